/*
 * Meshes a parametric surface on a uniform UV grid whose sample counts come from Step and
 * ForceSplit. Mesh turns the surface's U and V intervals into counts, signed step sizes and start
 * values, and stores them in a MeshingState shared through the UV property. It then fills the UV
 * list and runs DoMesh, which numbers the grid points, feeds the point and children channel
 * fillers and adds triangles or polygons. A V row marked as grouped at the beginning or end
 * collapses to one point, and a closed U direction reuses the first column's points for the seam.
 * Step and ForceSplit are also all that serialization, hashing and equality use.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    public abstract class UniformParametricSurfaceMesher<V> : SurfaceMesher<V>, IParametricSurfaceMesher<V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Not readonly because Activator.FillProperties writes both fields after construction.
        /// </summary>
        private double _step;
        private bool _forceSplit;

        protected UniformParametricSurfaceMesher(double step, bool forceSplit)
        {
            _step = step;
            _forceSplit = forceSplit;
        }

        protected UniformParametricSurfaceMesher() { }

        #region Public Properties

        public double Step { get { return _step; } }
        public bool ForceSplit { get { return _forceSplit; } }

        public IParametricSurface<V> ParametricSurface { get; private set; }

        /// <summary>
        /// NaN until Mesh has run once. Slow fillers receive this mesher in Begin, and during
        /// DoMesh this is the UV reached by the walk.
        /// </summary>
        public Vector2 UV { get { return _state == null ? Vector2.NaN : _state.UV; } }

        private MeshingState<V> _state;

        #endregion

        #region IParametricSurfaceMesher implementation

        /// <summary>
        /// Surfaces that are not parametric are not meshed and give false.
        /// </summary>
        public override bool Mesh(ISurface<V> surface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters)
        {
            bool res = false;

            if(surface is IParametricSurface<V>)
            {
                res = Mesh(surface as IParametricSurface<V>, mesh, parameters);
            }

            return res;
        }

        /// <summary>
        /// Counts become segment counts: an open U with UCount 5 has 4 segments, while a closed U
        /// keeps 5 because the seam joins back to the start. V is always treated as open. For a
        /// swapped interval the step is negated and start and end are taken from the opposite ends.
        /// </summary>
        public bool Mesh(IParametricSurface<V> parametricSurface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters)
        {
            bool closed = parametricSurface.UClosed;
            bool beginGrouped = parametricSurface.VBeginGrouped;
            bool endGrouped = parametricSurface.VEndGrouped;

            IInterval<double> uRange = parametricSurface.UInterval;
            IInterval<double> vRange = parametricSurface.VInterval;

            int u1Count = parametricSurface.UCount(Step, ForceSplit);
            int v1Count = parametricSurface.VCount(Step, ForceSplit);
            int uCount = closed ? u1Count : (u1Count - 1);
            int vCount = v1Count - 1;

            double uSize = uRange.Length() / uCount;
            double vSize = vRange.Length() / vCount;

            if (uRange.IsSwapped)
                uSize *= -1;

            if (vRange.IsSwapped)
                vSize *= -1;


            double uStart, uEnd, vStart, vEnd;

            if (!uRange.IsSwapped)
            {
                uStart = uRange.FromValue;
                uEnd = uRange.ToValue;
            }
            else
            {
                uStart = uRange.ToValue;
                uEnd = uRange.FromValue;
            }


            if (!vRange.IsSwapped)
            {
                vStart = vRange.FromValue;
                vEnd = vRange.ToValue;
            }
            else
            {
                vStart = vRange.ToValue;
                vEnd = vRange.FromValue;
            }

            MeshingState<V> state = new MeshingState<V>(uStart, uEnd, uSize, uCount, vStart, vEnd, vSize, vCount, closed, beginGrouped, endGrouped);
            // Set before FillUVs and DoMesh so that fillers reading ParametricSurface or UV see
            // this run.
            ParametricSurface = parametricSurface;
            _state = state;
            FillUVs(state, parametricSurface, mesh, parameters);

            return DoMesh(state, parametricSurface, mesh, parameters);
        }

        #endregion


        #region ISurfaceMesher overrides

        /// <summary>
        /// Appends 8 bytes for the step and 1 byte for the flag, in the platform's byte order.
        /// </summary>
        public override void AddBytes(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(Step));
            bytes.AddRange(BitConverter.GetBytes(ForceSplit));
        }

        /// <summary>
        /// The property names must match those read back in Activator.FillProperties.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            data.AddValueType(_step, "Step");
            data.AddValueType(_forceSplit, "ForceSplit");
        }

        /// <summary>
        /// Only the step feeds the hash, so meshers that differ only in ForceSplit share a hash
        /// code.
        /// </summary>
        public override int GetHashCode() { return _step.GetHashCode(); }

        /// <summary>
        /// Any subclass with the same V compares equal when both settings match; the concrete type
        /// is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            UniformParametricSurfaceMesher<V> other = obj as UniformParametricSurfaceMesher<V>;
            if (other == null) return false;

            return _forceSplit == other._forceSplit && _step.Equal(other._step, double.Epsilon);
        }

        #endregion


        #region Helper methods

        /// <summary>
        /// New point indexes continue from the mesh's current point count. This method writes no
        /// coordinates; it only numbers points in UVIndexes, then adds children that use those
        /// numbers. UVIndexes must have more than USegCount columns and more than VSegCount rows,
        /// because each cell reads I+1 and J+1.
        /// </summary>
        protected virtual bool DoMesh(MeshingState<V> state, IParametricSurface<V> parametricSurface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters)
        {
            int pointIndex = mesh.Points.Count;

            int uCount = state.UVIndexes.GetLength(0);
            int vCount = state.UVIndexes.GetLength(1);

            state.State = MeshingState.CreatingPoints;


            List<ISlowChannelFiller<V>> activeChannelFillers = new List<ISlowChannelFiller<V>>();
            // Fast point fillers get all UVs in one call. Slow ones start with no state and get
            // one AddValue per numbered point, in the same order as the UVs array. A declared
            // points channel missing from the mesh throws, and fillers of neither kind are
            // skipped.
            foreach (IChannelDeclaration<V> declaration in parameters.RequiredSurfaceChannels)
            {
                if (declaration.BindType == ChannelBind.Points)
                {
                    IChannel<string> channel = mesh.PointsChannel(declaration.Name);
                    if (channel != null)
                    {
                        if (declaration.Filler is IFastChannelFiller<V>)
                        {
                            (declaration.Filler as IFastChannelFiller<V>).AddValues(channel.GetData(), state.UVs, parametricSurface);
                        }
                        else if (declaration.Filler is ISlowChannelFiller<V>)
                        {
                            ISlowChannelFiller<V> filler = declaration.Filler as ISlowChannelFiller<V>;
                            filler.Begin(this, mesh, null, channel);
                            activeChannelFillers.Add(declaration.Filler as ISlowChannelFiller<V>);
                        }
                    }
                    else
                    {
                        throw new Exception("Declared points channel does not exist");
                    }
                }
            }


            state.UV.X2 = state.VFrom;
            for (int j = 0; j < vCount; j++)
            {
                state.J = j;
                state.UV.X1 = state.UFrom;
                // A grouped row yields one point that every column shares; with 5 columns,
                // UVIndexes[0..4,0] all hold the same index, and the slow fillers get only one
                // AddValue.
                if ((j == 0 && state.VBeginGrouped) || (j == (vCount - 1) && state.VEndGrouped))
                {
                    state.I = 0;
                    foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                        filler.AddValue();

                    for (int i = 0; i < uCount; i++)
                    {
                        state.UVIndexes[i, j] = pointIndex;
                    }

                    pointIndex++;
                }
                else
                {
                    for (int i = 0; i < uCount; i++)
                    {
                        state.I = i;
                        foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                            filler.AddValue();

                        state.UVIndexes[i, j] = pointIndex++;
                        state.UV.X1 += state.UStep;
                    }
                }
                state.UV.X2 += state.VStep;
            }



            // The seam column takes the first column's indexes, so the last cell in each row
            // closes back onto the start without new points.
            if (state.UClosed)
            {
                for (int j = 0; j < vCount; j++)
                {
                    state.UVIndexes[state.USegCount, j] = state.UVIndexes[0, j];
                }
            }


            // Point fillers end before the children phase, and the list is cleared so it can
            // collect the children fillers.
            foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                filler.End();

            activeChannelFillers.Clear();
            state.State = MeshingState.MeshingPolygon;


            // For either TriangleMesh type the method writes triangles straight into its
            // ChildrenIndexes. Any other mesh gets one polygon per cell through Add.
            IList<IndexTriangle> childrenIndexes = ((mesh as LorsaRa.Math.LinearAlgebra.Geometry.D2.TriangleMesh)?.ChildrenIndexes) ?? ((mesh as LorsaRa.Math.LinearAlgebra.Geometry.D3.TriangleMesh)?.ChildrenIndexes);

            // Slow children fillers receive the state, so they can read I, J and UV per cell. Fast
            // children fillers are handled after the loop.
            foreach (IChannelDeclaration<V> declaration in parameters.RequiredSurfaceChannels)
            {
                if (declaration.BindType == ChannelBind.Children)
                {
                    IChannel<string> channel = mesh.ChildrenChannel(declaration.Name);
                    if (channel != null)
                    {
                        if (declaration.Filler is ISlowChannelFiller<V>)
                        {
                            ISlowChannelFiller<V> filler = declaration.Filler as ISlowChannelFiller<V>;
                            filler.Begin(this, mesh, state, channel);
                            activeChannelFillers.Add(declaration.Filler as ISlowChannelFiller<V>);
                        }
                    }
                    else
                    {
                        throw new Exception("Declared children channel does not exist");
                    }
                }
            }


            // The loop counters live in the state so that slow fillers see the current cell.
            int lastChildrenCount = mesh.ChildrenCount;
            List<int> indexes = new List<int>();
            for (state.J = 0; state.J < state.VSegCount; state.J++)
            {
                state.Jpp = state.J + 1;
                for (state.I = 0; state.I < state.USegCount; state.I++)
                {
                    state.Ipp = state.I + 1;

                    // Splits each cell along its (I,J)–(I+1,J+1) diagonal. A triangle with two
                    // equal corners is skipped together with its AddValue, which keeps the channel
                    // aligned with the triangles. At a grouped first row i1 equals i4, so only
                    // (i1,i2,i3) is added.
                    if (childrenIndexes != null)
                    {
                        int i1 = state.UVIndexes[state.I, state.J];
                        int i2 = state.UVIndexes[state.Ipp, state.Jpp];
                        int i3 = state.UVIndexes[state.I, state.Jpp];
                        int i4 = state.UVIndexes[state.Ipp, state.J];

                        if (i1 != i2 && i1 != i3 && i2 != i3)
                        {
                            foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                                filler.AddValue();
                            childrenIndexes.Add(new IndexTriangle(i1, i2, i3));
                        }

                        if (i1 != i2 && i1 != i4 && i2 != i4)
                        {
                            foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                                filler.AddValue();
                            childrenIndexes.Add(new IndexTriangle(i1, i4, i2));
                        }
                    }
                    else
                    {
                        // Adds one polygon per cell and drops a corner that repeats the one before
                        // it. A cell touching a grouped row therefore becomes a triangle.
                        foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                            filler.AddValue();

                        indexes.Clear();
                        indexes.Add(state.UVIndexes[state.I, state.J]);
                        if (indexes.Last() != state.UVIndexes[state.Ipp, state.J]) indexes.Add(state.UVIndexes[state.Ipp, state.J]);
                        if (indexes.Last() != state.UVIndexes[state.Ipp, state.Jpp]) indexes.Add(state.UVIndexes[state.Ipp, state.Jpp]);
                        if (indexes.Last() != state.UVIndexes[state.I, state.Jpp]) indexes.Add(state.UVIndexes[state.I, state.Jpp]);

                        mesh.Add(indexes.ToArray());
                    }
                }
            }
            // Now holds the number of children this call added, which the fast children fillers
            // need.
            lastChildrenCount = mesh.ChildrenCount - lastChildrenCount;


            foreach (IChannelDeclaration<V> declaration in parameters.RequiredSurfaceChannels)
            {
                if (declaration.BindType == ChannelBind.Children)
                {
                    IChannel<string> channel = mesh.ChildrenChannel(declaration.Name);
                    if (channel != null)
                    {
                        if (declaration.Filler is IFastChannelFiller<V>)
                        {
                            IFastChannelFiller<V> filler = declaration.Filler as IFastChannelFiller<V>;
                            filler.AddValues(channel.GetData(), lastChildrenCount);
                        }
                    }
                    else
                    {
                        throw new Exception("Declared children channel does not exist");
                    }
                }
            }



            // Slow children fillers end only after the fast ones have run, then the list is
            // cleared.
            state.State = MeshingState.None;

            foreach (ISlowChannelFiller<V> filler in activeChannelFillers)
                filler.End();

            activeChannelFillers.Clear();
            return true;
        }

        /// <summary>
        /// Builds the UV list in the same row and column order that DoMesh numbers points, so
        /// UVs[k] belongs to the k-th new point; the two walks must stay in step. Each grouped row
        /// gives one UV instead of uCount, so a 5×4 grid with both ends grouped holds 20 − 4 − 4 =
        /// 12.
        /// </summary>
        protected void FillUVs(MeshingState<V> state, IParametricSurface<V> parametricSurface, IMesh<V> mesh, ISurfaceMeshParameters<V> parameters)
        {
            int index = 0;
            int uCount = state.UVIndexes.GetLength(0);
            int vCount = state.UVIndexes.GetLength(1);
            int uvCount = uCount * vCount;
            if (state.VBeginGrouped)
            {
                uvCount -= uCount - 1;
            }
            if (state.VEndGrouped)
            {
                uvCount -= uCount - 1;
            }

            state.UVs = new Vector2[uvCount];


            state.UV.X2 = state.VFrom;
            for (int j = 0; j < vCount; j++)
            {
                state.UV.X1 = state.UFrom;
                if ((j == 0 && state.VBeginGrouped) || (j == (vCount - 1) && state.VEndGrouped))
                {
                    state.UVs[index] = state.UV;
                    index++;
                }
                else
                {
                    for (int i = 0; i < uCount; i++)
                    {
                        state.UVs[index] = state.UV;

                        state.UV.X1 += state.UStep;
                        index++;
                    }
                }

                state.UV.X2 += state.VStep;
            }
        }

        #endregion


        /// <summary>
        /// Subclasses create the instance, and FillProperties then sets the private settings from
        /// the "Step" and "ForceSplit" values. An item of another type fails with a null reference.
        /// </summary>
        public abstract class Activator : IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            public bool CanFillProperties { get { return true; } }
            public void FillProperties(IDeserializationData data, object item)
            {
                (item as UniformParametricSurfaceMesher<V>)._step = (double)data.GetPropertyValue("Step");
                (item as UniformParametricSurfaceMesher<V>)._forceSplit = (bool)data.GetPropertyValue("ForceSplit");
            }
        }
    }
}
