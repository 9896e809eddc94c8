/*
 * Extends a data channel with geometric transformation support, and supplies an activator that
 * rebuilds such channels during deserialization from their stored Id and Data.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra
{
    public class GeometryChannel<TId, TData, V> : Channel<TId, TData>, IGeometryChannel<V> where V : struct, IVector<V, double> where TId : IEquatable<TId>
    {
        public GeometryChannel(TId id, IList<TData> data)
            : base(id, data)
        {
        }

        /// <summary>
        /// Does nothing at this level; being virtual, derived channels can override it.
        /// </summary>
        public virtual void Transform(ITransformation<V, double> transformation)
        {
        }

        new public class Activator : Channel<TId, TData>.Activator
        {
            override public Object CreateObject(IDeserializationData data)
            {
                // The direct casts throw if the stored Id or Data holds a value of another type.
                return new GeometryChannel<TId, TData, V>((TId)data.GetPropertyValue("Id"), (IList<TData>)data.GetPropertyValue("Data"));
            }
        }
    }
}
