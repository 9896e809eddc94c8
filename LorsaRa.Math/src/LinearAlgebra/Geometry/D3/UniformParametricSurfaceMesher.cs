/*
 * Meshes a parametric surface on a uniform (u, v) grid; for a PolylineMesh target it builds grid
 * lines instead of faces. The polyline path runs in three phases recorded in state.State. First it
 * numbers the grid nodes into state.UVIndexes while point-channel fillers add one value per node.
 * Then it walks each grid row and then each grid column, cutting a line into separate polylines
 * wherever the children-channel values of consecutive segments differ. Slow fillers are driven
 * through the shared MeshingState and are started with Begin and finished with End around the
 * phases; fast fillers are accepted only for point channels, where they receive all UVs at once.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Math.LinearAlgebra.Geometry.D3
{
    public class UniformParametricSurfaceMesher : UniformParametricSurfaceMesher<Vector3>
    {
        public UniformParametricSurfaceMesher(double step, bool forceSplit = false)
            : base(step, forceSplit) { }

        protected UniformParametricSurfaceMesher() { }


        protected override bool DoMesh(MeshingState<Vector3> state, IParametricSurface<Vector3> parametricSurface, IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            // Only polyline meshes take the grid-line path; every other mesh goes to the base
            // class.
            if (mesh is PolylineMesh)
            {
                return DoMeshPolyline(state, parametricSurface, mesh, parameters);
            }
            else
            {
                return base.DoMesh(state, parametricSurface, mesh, parameters);
            }
        }

        protected bool DoMeshPolyline(MeshingState<Vector3> state, IParametricSurface<Vector3> parametricSurface, IMesh<Vector3> mesh, ISurfaceMeshParameters<Vector3> parameters)
        {
            // Node numbering continues from the mesh's current point count, so the indexes lie
            // past any points already present.
            int itemCount = mesh.Points.Count;

            // The index grid prepared in state decides how many nodes are numbered and walked.
            int width = state.UVIndexes.GetLength(0);
            int height = state.UVIndexes.GetLength(1);

            List<int> indexes = new List<int>();

            List<KeyValuePair<IChannelDeclaration<Vector3>, object>> latestRequiredChannelValues = new List<KeyValuePair<IChannelDeclaration<Vector3>, object>>();
            List<KeyValuePair<IChannelDeclaration<Vector3>, object>> currentRequiredChannelValues = new List<KeyValuePair<IChannelDeclaration<Vector3>, object>>();

            

            state.State = MeshingState.CreatingPoints;

            List<Tuple<IChannelDeclaration<Vector3>, ISlowChannelFiller<Vector3>>> slowCurveChannelFillers = new List<Tuple<IChannelDeclaration<Vector3>, ISlowChannelFiller<Vector3>>>();

            // Point-bound channels are set up first: fast fillers do all their work here, while
            // slow ones are begun now and asked for one value per numbered node below.
            foreach (IChannelDeclaration<Vector3> curveChannelFiller in parameters.RequiredCurveChannels)
            {
                if (curveChannelFiller.BindType == ChannelBind.Points)
                {
                    IChannel<string> channel = mesh.PointsChannel(curveChannelFiller.Name);

                    if (curveChannelFiller.Filler is IFastChannelFiller<Vector3>)
                    {
                        (curveChannelFiller.Filler as IFastChannelFiller<Vector3>).AddValues(channel.GetData(), state.UVs, parametricSurface);
                    }
                    else if (curveChannelFiller.Filler is ISlowChannelFiller<Vector3>)
                    {
                        ISlowChannelFiller<Vector3> fill = curveChannelFiller.Filler as ISlowChannelFiller<Vector3>;

                        fill.Begin(this, mesh, state, channel);

                        slowCurveChannelFillers.Add(Tuple.Create(curveChannelFiller, fill));
                    }
                }
            }

            state.UV.X2 = state.VFrom;
            for (int j = 0; j < height; j++)
            {
                state.J = j;
                state.UV.X1 = state.UFrom;

                // A grouped first or last row collapses to one node: every column shares a single
                // index, and slow fillers add one value for it. Example: width 4, height 3,
                // VBeginGrouped, starting at count 10 gives row 0 all 10, row 1 11 to 14 and row 2
                // 15 to 18.
                if ((j == 0 && state.VBeginGrouped) || (j == height - 1 && state.VEndGrouped))
                {
                    state.I = 0;
                    foreach (var curveChannelFiller in slowCurveChannelFillers)
                    {
                        curveChannelFiller.Item2.AddValue();
                    }

                    for (int i = 0; i < width; i++)
                    {
                        state.UVIndexes[i, j] = itemCount;
                    }

                    itemCount++;
                }
                else
                {
                    for (int i = 0; i < width; i++)
                    {
                        state.I = i;
                        foreach (var curveChannelFiller in slowCurveChannelFillers)
                        {
                            curveChannelFiller.Item2.AddValue();
                        }

                        // The filler values added just above belong to this node, because values
                        // and numbers advance together.
                        state.UVIndexes[i, j] = itemCount++;

                        state.UV.X1 += state.UStep;
                    }
                }

                state.UV.X2 += state.VStep;
            }

            if (state.UClosed)
            {
                // set border values together

                for (int j = 0; j < height; j++)
                {
                    // On a closed-u surface the last column reuses the first column's indexes, so
                    // each row's polyline ends on its own start node.
                    state.UVIndexes[state.USegCount, j] = state.UVIndexes[0, j];
                }
            }

            
            // The point fillers are finished and the list is emptied before the same list collects
            // the children fillers.
            foreach (var curveChannelFiller in slowCurveChannelFillers)
            {
                curveChannelFiller.Item2.End();
            }
            slowCurveChannelFillers.Clear();






            state.State = MeshingState.MeshingPolylineHorizontal;
            foreach (IChannelDeclaration<Vector3> curveChannelFiller in parameters.RequiredCurveChannels)
            {
                if (curveChannelFiller.BindType == ChannelBind.Children)
                {
                    if (curveChannelFiller.Filler is IFastChannelFiller<Vector3>)
                    {
                        // Children-bound channels accept only slow fillers; a fast one throws
                        // NotSupportedException.
                        throw new NotSupportedException();
                    }
                    else if (curveChannelFiller.Filler is ISlowChannelFiller<Vector3>)
                    {
                        ISlowChannelFiller<Vector3> fill = curveChannelFiller.Filler as ISlowChannelFiller<Vector3>;

                        // These fillers are begun once and serve both the row and the column walk;
                        // they were handed state, which carries the current phase and counters.
                        fill.Begin(this, mesh, state, mesh.ChildrenChannel(curveChannelFiller.Name));

                        slowCurveChannelFillers.Add(Tuple.Create(curveChannelFiller, fill));
                    }
                }
            }

            state.J = 0;
            while (state.J < height)
            {
                state.Jpp = state.J + 1;

                bool someRequiredDiffer = true;

                currentRequiredChannelValues.Clear();
                latestRequiredChannelValues.Clear();
                indexes.Clear();

                indexes.Add(state.UVIndexes[0, state.J]);

                state.I = 1;
                while (state.I < state.USegCount + 1)
                {
                    state.Ipp = state.I + 1;

                    // After the swap, latest holds the previous segment's values and current is
                    // refilled for this segment, so only two lists are ever used.
                    LorsaRa.Common.Helper.Swap(ref currentRequiredChannelValues, ref latestRequiredChannelValues);
                    currentRequiredChannelValues.Clear();

                    foreach (var currentChannelValue in slowCurveChannelFillers)
                    {
                        currentRequiredChannelValues.Add(new KeyValuePair<IChannelDeclaration<Vector3>, object>(currentChannelValue.Item1, currentChannelValue.Item2.GetValue()));
                    }



                    // The first segment of a line has nothing to compare with and never causes a
                    // cut; a false someRequiredDiffer marks a changed key or value.
                    if (latestRequiredChannelValues.Count == 0)
                    {
                        someRequiredDiffer = true;
                    }
                    else
                    {
                        someRequiredDiffer = true;
                        // With no slow children fillers both lists stay empty, so each row becomes
                        // exactly one polyline.
                        for (int k = 0; k < latestRequiredChannelValues.Count; k++)
                        {
                            KeyValuePair<IChannelDeclaration<Vector3>, object> current = currentRequiredChannelValues[k];
                            KeyValuePair<IChannelDeclaration<Vector3>, object> latest = latestRequiredChannelValues[k];

                            if (current.Key != latest.Key)
                            {
                                someRequiredDiffer = false;
                                break;
                            }

                            if (!(current.Key.Filler as ISlowChannelFiller<Vector3>).ValuesAreEqual(current.Value, latest.Value))
                            {
                                someRequiredDiffer = false;
                                break;
                            }
                        }
                    }

                    // Example with four segments valued A, A, B, B: when the first B segment
                    // arrives, nodes 0 to 2 go out with A. The new line restarts at node 2, so
                    // both polylines share that node, and nodes 2 to 4 go out with B at the end.
                    if (!someRequiredDiffer)
                    {
                        // The polyline is emitted with one child-channel value per channel, taken
                        // from the segments it covers.
                        AddPolyline(mesh, indexes, latestRequiredChannelValues);


                        someRequiredDiffer = true;

                        indexes.Clear();
                        // Restarting at the previous node keeps the line continuous across the
                        // cut.
                        indexes.Add(state.UVIndexes[state.I - 1, state.J]);
                    }

                    indexes.Add(state.UVIndexes[state.I, state.J]);

                    // The last segment always closes the current polyline with its own values.
                    if (state.I == state.USegCount)
                    {
                        AddPolyline(mesh, indexes, currentRequiredChannelValues);
                    }

                    state.I++;
                }

                state.J++;
            }

            state.State = MeshingState.MeshingPolylineVertical;
            state.I = 0;

            // Columns are walked the same way, over J from 1 to VSegCount, for each of the width
            // columns.
            while (state.I < width)
            {
                state.Ipp = state.I + 1;

                bool someRequiredDiffer = true;

                currentRequiredChannelValues.Clear();
                latestRequiredChannelValues.Clear();
                indexes.Clear();

                indexes.Add(state.UVIndexes[state.I, 0]);

                state.J = 1;
                while (state.J < state.VSegCount + 1)
                {
                    state.Jpp = state.J + 1;

                    LorsaRa.Common.Helper.Swap(ref currentRequiredChannelValues, ref latestRequiredChannelValues);
                    currentRequiredChannelValues.Clear();

                    foreach (var currentChannelValue in slowCurveChannelFillers)
                    {
                        currentRequiredChannelValues.Add(new KeyValuePair<IChannelDeclaration<Vector3>, object>(currentChannelValue.Item1, currentChannelValue.Item2.GetValue()));
                    }



                    if (latestRequiredChannelValues.Count == 0)
                    {
                        someRequiredDiffer = true;
                    }
                    else
                    {
                        someRequiredDiffer = true;
                        for (int k = 0; k < latestRequiredChannelValues.Count; k++)
                        {
                            KeyValuePair<IChannelDeclaration<Vector3>, object> current = currentRequiredChannelValues[k];
                            KeyValuePair<IChannelDeclaration<Vector3>, object> latest = latestRequiredChannelValues[k];

                            if (current.Key != latest.Key)
                            {
                                someRequiredDiffer = false;
                                break;
                            }

                            if (!(current.Key.Filler as ISlowChannelFiller<Vector3>).ValuesAreEqual(current.Value, latest.Value))
                            {
                                someRequiredDiffer = false;
                                break;
                            }
                        }
                    }

                    if (!someRequiredDiffer)
                    {
                        AddPolyline(mesh, indexes, latestRequiredChannelValues);

                        someRequiredDiffer = true;

                        indexes.Clear();
                        // As in the row walk, the new polyline starts at the node it shares with
                        // the one just emitted.
                        indexes.Add(state.UVIndexes[state.I, state.J - 1]);
                    }

                    indexes.Add(state.UVIndexes[state.I, state.J]);

                    if (state.J == state.VSegCount)
                    {
                        AddPolyline(mesh, indexes, currentRequiredChannelValues);
                    }

                    state.J++;
                }

                state.I++;
            }

            state.State = MeshingState.None;
            // The children fillers end only here, after both walks.
            foreach (var curveChannelFiller in slowCurveChannelFillers)
            {
                curveChannelFiller.Item2.End();
            }
            slowCurveChannelFillers.Clear();






            // The polyline path returns true once both walks finish.
            return true;
        }


        /// <summary>
        /// Adds one polyline over the given point indexes, with one child-channel value per channel.
        /// </summary>
        private static void AddPolyline(IMesh<Vector3> mesh, List<int> indexes, List<KeyValuePair<IChannelDeclaration<Vector3>, object>> channelValues)
        {
            // ToArray copies the indexes, so the caller can clear and reuse the list right
            // afterwards.
            mesh.Add(indexes.ToArray());

            foreach (var u in channelValues)
            {
                IList channel = mesh.ChildrenChannel(u.Key.Name);
                // Each polyline appends one value to every listed children channel, in the same
                // order as the polylines are added.
                channel.Add(u.Value);
            }
        }

        public new class Activator : UniformParametricSurfaceMesher<Vector3>.Activator
        {
            public override object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                // Deserialization uses the parameterless constructor and reads no properties from
                // data.
                return new UniformParametricSurfaceMesher();
            }
        }
    }
}
