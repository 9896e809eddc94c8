using System;

namespace LorsaRa.Common.Annotations
{
    /// <summary>
    /// Marks a field, property, parameter or return value that is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Method)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
