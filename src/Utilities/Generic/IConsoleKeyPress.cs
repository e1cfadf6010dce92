/*
 * Lets code check for and read console keys through an interface instead of calling Console
 * directly.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    public interface IConsoleKeyPress
    {
        bool KeyAvailable { get; }
        ConsoleKeyInfo ReadKey(bool intercept);
    }
}
