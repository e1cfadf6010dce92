/*
 * Marker attribute with no members that may be placed on any target.
 */
using System;
using System.Linq;

namespace Lorsalia.Utilities.Generic 
{
    [AttributeUsage(AttributeTargets.All)]
    public class CppJsonQtAttribute : Attribute { }
}
