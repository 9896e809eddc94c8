/*
 * Draws isolines over a set of child scene nodes. Each selected child supplies a point (its
 * transformed origin) and a scalar value, and the points are Delaunay-triangulated. Polylines are
 * then traced from that triangle mesh for each requested iso value. The geometry is built lazily
 * in UpdateViews and discarded whenever IsoValues is replaced, so the next update rebuilds it.
 */
using System;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Views
{
    public class NodesToIsolinesView : GeometryNodeView<Vector3>
    {
        /// <summary>
        /// An extra channel named IsoValues, bound to Position0, defaulting to 0 and compared by
        /// exact equality. It travels with the position channel in the curve mesh parameters.
        /// </summary>
        private static readonly ChannelDeclaration<double, Vector3> _channelDeclaration =
            new ChannelDeclaration<double, Vector3>(
                "IsoValues",
                ChannelBind.Position0,
                (f) => 0,
                (a, b) => a == b);

        private double[] _isoValues;

        public NodesToIsolinesView(
            ISceneNode<Vector3> sceneNode,
            IMaterial<Vector3> material,
            Func<ISceneNode<Vector3>, double> valueGetter,
            Predicate<ISceneNode<Vector3>> childPredicate,
            double[] isoValues,
            ISceneNodeViewer<Vector3> sceneNodeViewer,
            ISceneViewer<Vector3> sceneViewer) :
            base(sceneNode, null, material, sceneNodeViewer, sceneViewer)
        {
            _valueGetter = valueGetter;
            _childPredicate = childPredicate;
            IsoValues = isoValues;
        }

        public double[] IsoValues
        {
            get { return _isoValues; }
            protected set
            {
                // Compared by reference, so editing the same array in place does not invalidate
                // the geometry; a new array must be assigned.
                if (_isoValues == value) return;

                _isoValues = value;
                OnIsoValuesChanged();
            }
        }

        private Func<ISceneNode<Vector3>, double> _valueGetter;
        private Predicate<ISceneNode<Vector3>> _childPredicate;

        public override void UpdateViews()
        {
            // CreatePolylines can return null, in which case Geometry stays null and the build is
            // retried on every update.
            if (Geometry == null && IsoValues != null)
            {
                Geometry = CreatePolylines(SceneNode, _valueGetter, _childPredicate);
            }

            base.UpdateViews();
        }

        protected void InvalidateGeometry()
        {
            Geometry = null;
        }

        protected virtual TriangleMesh CreateTriangleMesh(System.Collections.Generic.List<Vector3> points)
        {
            DelaunayTriangulation d = new DelaunayTriangulation();
            d.Points.Add(points);
            var indexes = d.Triangulate();
            return new TriangleMesh(points, indexes);
        }

        protected virtual IGeometry<Vector3> CreatePolylines(
           ISceneNode<Vector3> node,
           Func<ISceneNode<Vector3>, double> valueGetter,
           Predicate<ISceneNode<Vector3>> childPredicate)
        {
            // Children are filtered with the stored predicate. With fewer than three points no
            // triangle can form, so no geometry is made.
            var nodes = node.Children.Where(n => _childPredicate(n)).ToArray();
            if (nodes.Length < 3)
                return null;

            var p = new System.Collections.Generic.List<Vector3>(nodes.Length);
            var v = new System.Collections.Generic.List<double>(nodes.Length);


            double value = double.NaN;
            bool first = true;
            bool checkV = true;
            foreach (var item in nodes)
            {
                // A child without a transformation is placed at the origin.
                var transformation = item.Transformation;
                if (transformation == null)
                    p.Add(Vector3.Zero);
                else
                    p.Add(transformation.TransformPoint(Vector3.Zero));

                var val = valueGetter(item);
                // checkV turns false once two consecutive values differ and neither is NaN. For
                // example, [2, 2, 5] clears it at 5, but [2, 2, NaN, 5] keeps it, because both
                // pairs around the NaN are skipped.
                if (!first)
                {
                    if (checkV && val != value && !double.IsNaN(val) && !double.IsNaN(value))
                    {
                        checkV = false;
                    }
                }
                value = val;
                v.Add(value);

                if (first)
                    first = false;

            }
            // With no such differing pair, the values count as constant and no isolines are
            // produced.
            if (checkV)
                return null;

            var mesh = CreateTriangleMesh(p);

            // Curves are meshed with a uniform mesher of 1 and carry positions plus the iso-value
            // channel.
            var meshParameters = new CurveMeshParameters<Vector3>(
                    new UniformParametricCurveMesher(1),
                    new ChannelSetDeclaration<Vector3>(
                        CommonChannels<Vector3>.Position,
                        _channelDeclaration
                        ));

            var polylines = LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.CreatePolylineMesh(meshParameters);
            LorsaRa.Math.LinearAlgebra.Geometry.D3.Helper.FromChannelIsolines(polylines, mesh, meshParameters, v, _isoValues);

            return polylines;
        }

        private void OnIsoValuesChanged()
        {
            InvalidateGeometry();
        }

    }
}
