/*
 * Fills a Vector2 texture-coordinate channel from a parametric surface, which writes a coordinate
 * for each uv into the list; the list must be an IList<Vector2>.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class D2TextureCoordinateFiller : IFastChannelFiller<Vector2>
    {
        public void AddValues(IList list, Vector2[] uvs, IParametricSurface<Vector2> parametricSurface)
        {
            parametricSurface.TextureCoordinates(uvs, list as IList<Vector2>);
        }

        public void AddValues(IList list, double[] ts, IParametricCurve<Vector2> parametricCurve)
        {
        }

        public void AddValues(IList list, int count)
        {
        }
    }
}
