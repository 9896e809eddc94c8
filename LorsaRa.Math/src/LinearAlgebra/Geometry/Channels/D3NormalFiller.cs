/*
 * Fills a Vector3 normal channel by having the parametric surface write normals for the given uv
 * parameters directly into the list, which must be an IList<Vector3>.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.Channels
{
    public class D3NormalFiller : IFastChannelFiller<Vector3>
    {
        public void AddValues(IList list, Vector2[] uvs, IParametricSurface<Vector3> parametricSurface)
        {
            parametricSurface.Normals(true, uvs, list as IList<Vector3>);
        }

        public void AddValues(IList list, double[] ts, IParametricCurve<Vector3> parametricCurve)
        {
            throw new NotImplementedException();
        }

        public void AddValues(IList list, int count)
        {
            throw new NotImplementedException();
        }
    }
}
