/*
 * Marker attribute for methods that carries no data.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    [AttributeUsage(AttributeTargets.Method)]
    public class DelegatedAdminSafe : Attribute { }
}
