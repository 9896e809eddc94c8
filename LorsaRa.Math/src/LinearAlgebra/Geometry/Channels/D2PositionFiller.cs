/*
 * Fills a Vector2 position channel by having the parametric surface or curve write positions for
 * the given parameters straight into the list, which must be an IList<Vector2> for the cast to
 * give a usable list.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class D2PositionFiller : IFastChannelFiller<Vector2>
    {
        public void AddValues(IList list, Vector2[] uvs, IParametricSurface<Vector2> parametricSurface)
        {
            parametricSurface.Positions(true, uvs, list as IList<Vector2>);
        }

        public void AddValues(IList list, double[] ts, IParametricCurve<Vector2> parametricCurve)
        {
            parametricCurve.Positions(true, ts, list as IList<Vector2>);
        }

        public void AddValues(IList list, int count)
        {
            throw new NotImplementedException();
        }
    }
}
