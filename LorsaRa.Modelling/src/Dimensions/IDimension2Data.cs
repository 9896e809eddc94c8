/*
 * Declares two-dimensional dimension data over vector type V that can be cloned, transformed and
 * enumerated as positions.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common.XML;

namespace LorsaRa.Modelling.Dimensions
{
    public interface IDimension2Data<V> : IDimensionData<V>, ICloneable, ITransformable<V>
        where V : struct, IVector<V, double>
    {
        IEnumerable<Dimension2Position<V>> Positions {get;} 
    }
}
