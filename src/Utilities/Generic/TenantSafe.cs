/*
 * Member-less marker attribute that may only be placed on methods.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    [AttributeUsage(AttributeTargets.Method)]
    public class TenantSafe : Attribute { }
}
