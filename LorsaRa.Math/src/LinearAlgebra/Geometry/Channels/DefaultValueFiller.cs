/*
 * Fills a channel with one fixed value per sample and never uses the parametric object. The number
 * of copies comes from the explicit count, the uv array length or the parameter array length; for
 * example, four uvs append four copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class DefaultValueFiller<V, T> : IFastChannelFiller<V> where V : struct, IVector<V, double> 
    {
        private T _defaultValue;

        public DefaultValueFiller(T defaultValue)
        {
            _defaultValue = defaultValue;
        }

        public DefaultValueFiller()
        {
            // For value types default(T) is the zero value, such as 0.0 for double; for reference
            // types it is null.
            _defaultValue = default(T);
        }

        public void AddValues(IList list, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Values are appended through the non-generic IList, so value-type values are
                // boxed and the list's element type must accept T.
                list.Add(_defaultValue);
            }
        }

        public void AddValues(IList list, Vector2[] uvs, IParametricSurface<V> parametricSurface)
        {
            for (int i = 0; i < uvs.Length; i++)
            {
                list.Add(_defaultValue);
            }
        }

        public void AddValues(IList list, double[] ts, IParametricCurve<V> parametricCurve)
        {
            for (int i = 0; i < ts.Length; i++)
            {
                list.Add(_defaultValue);
            }
        }
    }
}
