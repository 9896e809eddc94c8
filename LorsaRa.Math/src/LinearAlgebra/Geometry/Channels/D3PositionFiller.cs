/*
 * Fills a Vector3 position channel by delegating to the surface's or curve's Positions method,
 * which writes directly into the list; the list must be an IList<Vector3>.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LorsaRa.Common.XML;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class D3PositionFiller : IFastChannelFiller<Vector3>
    {
        public void AddValues(IList list, Vector2[] uvs, IParametricSurface<Vector3> parametricSurface)
        {
            parametricSurface.Positions(true, uvs, list as IList<Vector3>);
        }

        public void AddValues(IList list, double[] ts, IParametricCurve<Vector3> parametricCurve)
        {
            parametricCurve.Positions(true, ts, list as IList<Vector3>);
        }

        public void AddValues(IList list, int count)
        {
            throw new NotImplementedException();
        }
    }
}
