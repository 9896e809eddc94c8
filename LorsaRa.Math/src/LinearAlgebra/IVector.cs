using System;
using LorsaRa.Common.Collections;
namespace LorsaRa.Math.LinearAlgebra
{
    /// <summary>
    /// Defines a 1-dimensional vector.
    /// </summary>
    /// <typeparam name="T">The type of the coordinate values.</typeparam>
    public interface IVector1<T> : IVector<T>, IIndexerWritable<int, T>, ICloneable
    {
        T X1 { get; set; }
    }

    /// <summary>
    /// Defines a 2-dimensional vector.
    /// </summary>
    /// <typeparam name="T">The type of the coordinate values.</typeparam>
    public interface IVector2<T> : IVector<T>, IIndexerWritable<int, T>, ICloneable
    {
        T X1 { get; set; }
        T X2 { get; set; }
    }

    /// <summary>
    /// Defines a 3-dimensional vector.
    /// </summary>
    /// <typeparam name="T">The type of the coordinate values.</typeparam>
    public interface IVector3<T> : IVector<T>, IIndexerWritable<int, T>, ICloneable
    {
        T X1 { get; set; }
        T X2 { get; set; }
        T X3 { get; set; }
    }

    /// <summary>
    /// Defines a 4-dimensional vector.
    /// </summary>
    /// <typeparam name="T">The type of the coordinate values.</typeparam>
    public interface IVector4<T> : IVector<T>, IIndexerWritable<int, T>, ICloneable
    {
        T X1 { get; set; }
        T X2 { get; set; }
        T X3 { get; set; }
        T X4 { get; set; }
    }

    /// <summary>
    /// Defines a 5-dimensional vector.
    /// </summary>
    /// <typeparam name="T">The type of the coordinate values.</typeparam>
    public interface IVector5<T> : IVector<T>, IIndexerWritable<int, T>, ICloneable
    {
        T X1 { get; set; }
        T X2 { get; set; }
        T X3 { get; set; }
        T X4 { get; set; }
        T X5 { get; set; }
    }
}
