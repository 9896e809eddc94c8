using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Dimensions
{
    //
    //
    // Dimension 1
    //
    //

    public interface IDimension1<V> : IDimension<V> where V : struct, IVector<V, double>
    {
        #region Properties

        /// <summary>
        /// A single-point dimension anchored at this position.
        /// </summary>
        V TargetPoint
        {
            get;
        }

        V OutgoingDirection
        {
            get;
        }

        V ValueDirection
        {
            get;
        }

        #endregion Properties
    }

    //
    //
    // Dimension 2
    //
    //

    public interface IDimension2<V> : IDimension<V> where V : struct, IVector<V, double>
    {
        #region Properties

        V PointA
        {
            get;
        }

        V PointB
        {
            get;
        }

        /// <summary>
        /// The direction in which the dimension line is offset away from the measured segment.
        /// </summary>
        V OutgoingDirection
        {
            get;
        }

        bool InvertEnds
        {
            get;
        }

        bool InvertText
        {
            get;
        }

        bool TextInside
        {
            get;
        }

        /// <summary>
        /// A length that is left out of the drawn dimension, as the name implies.
        /// </summary>
        double SkipedLenght
        {
            get;
        }

        #endregion Properties
    }

    //
    //
    // Dimension Data
    //
    //

    public interface IDimensionData<V> : ITransformable<V>, ICloneable where V : struct, IVector<V, double>
    {
        #region Properties

        /// <summary>
        /// The formatted text of the label, not a number. The builders in this code fill it from a
        /// formatting delegate.
        /// </summary>
        string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Tag object that can contain all temporary values. This object is not used in the serializing process.
        /// </summary>
        object Tag
        {
            get;
            set;
        }

        #endregion Properties
    }

    public interface IDimension<V> where V : struct, IVector<V, double>
    {
        #region Properties

        /// <summary>
        /// Gets the value that the dimension represents.
        /// </summary>
        string Value
        {
            get;
        }

        /// <summary>
        /// Gets how the ends of the dimension will be represented.
        /// </summary>
        DimensionEnd DimensionEnd
        {
            get;
        }

        /// <summary>
        /// Gets the distance from the dimension to its end.
        /// </summary>
        double DimensionEndSize
        {
            get;
        }

        TextMaterial<V> TextMaterial
        {
            get;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds the extents of this dimension to the given compound region so that bounds and zoom
        /// can include it.
        /// </summary>
        void FillBoundingRegion(CompoundBoundingRegion<V> compoundBoundingRegion);

        #endregion Methods
    }

    //
    //
    // Enums
    //
    //

    public enum DimensionEnd : int
    {
        /// <summary>
        /// Draws a line normal to the dimension.
        /// </summary>
        Thin = 0,

        /// <summary>
        /// Represents an arrow with a triangular shape.
        /// </summary>
        Wide = 1,

        /// <summary>
        /// Represents an arrow with a triangular shape.
        /// </summary>
        ClosedBorder = 2,

        /// <summary>
        /// Represents an arrow with a the triangle filled in.
        /// </summary>
        ClosedFilled = 3,

        /// <summary>
        /// Represents a single line
        /// </summary>
        OneLine = 4
    }
}
