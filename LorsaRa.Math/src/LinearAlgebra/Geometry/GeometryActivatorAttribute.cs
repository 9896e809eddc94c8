using System;

namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Names the activator that deserializes the geometry class it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class GeometryActivatorAttribute : Attribute
    {
        public GeometryActivatorAttribute(Type activatorType)
        {
            ActivatorType = activatorType;
        }

        public Type ActivatorType { get; }
    }
}
