/*
 * Events that give a string key for flood detection and an object describing the flood event.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    public interface IEventFloodLimitable
    {
        String DetectionKey();

        Object CreateFloodEventData();
    }
}
