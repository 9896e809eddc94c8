/*
 * Fills texture coordinates for three-dimensional surfaces; the channel holds Vector2 values, so
 * the list is cast to IList<Vector2> even though the surface is over Vector3.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class D3TextureCoordinateFiller : IFastChannelFiller<Vector3>
    {
        public void AddValues(IList list, Vector2[] uvs, IParametricSurface<Vector3> parametricSurface)
        {
            parametricSurface.TextureCoordinates(uvs, list as IList<Vector2>);
        }

        public void AddValues(IList list, double[] ts, IParametricCurve<Vector3> parametricCurve)
        {
        }

        public void AddValues(IList list, int count)
        {
        }
    }
}
