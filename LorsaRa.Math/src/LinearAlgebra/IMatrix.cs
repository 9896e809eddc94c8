/*
 * Extends IMatrix<T> with void arithmetic against a struct matrix type M, cloning, and equality
 * with M.
 */
using System;
using LorsaRa.Common.Collections;
namespace LorsaRa.Math.LinearAlgebra
{
    public interface IMatrix<M, T> : IMatrix<T>, ICloneable, IEquatable<M>
        where M : struct, IMatrix<T>
    {
        void Plus(M matrix);
        void Minus(M matrix);
        void Product(M matrix);
    }
}
