/*
 * Draws hatch fills as line-segment meshes for 2D scene nodes whose surface material is filled
 * with a hatch brush. The viewer accepts such nodes, builds a polyline mesh from the material's
 * curve mesh parameters, and fills it with hatch segments. It then wraps that mesh in a view that
 * stands in for the node's geometry. The view listens to the node's geometry object: edits to its
 * properties rebuild the same mesh in place, while a swap to another geometry object moves the
 * listener and builds a new mesh. The hatch is generated from the geometry's half size, and
 * rectangle hatches are then moved to the rectangle's centre.
 */
using LorsaRa.Common;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Help = LorsaRa.Math.LinearAlgebra.Geometry.D2.Helper;
using MaterialsHelper = LorsaRa.Modelling.Scene.Materials.Helper;
using LorsaRa.Modelling.Scene.Viewers;

namespace CalreLor.Core
{
    public class HatchGeometryNodeViewer : LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.GeometryNodeViewer<Vector2>
    {

        /// <summary>
        /// View whose Geometry is the generated hatch mesh rather than the node's own geometry. It
        /// keeps that mesh in step with the node's geometry through a PropertyChanged handler.
        /// </summary>
        public class HatchGeometryNodeView : GeometryNodeView<Vector2>
        {
            /// <summary>
            /// Subscribes to the node's current geometry so that later property edits on it reach
            /// OnGeometryPropertyChanged.
            /// </summary>
            public HatchGeometryNodeView(IGeometryNode<Vector2> sceneNode, 
                IGeometry<Vector2> geometry, 
                IMaterial<Vector2> material, 
                ISceneNodeViewer<Vector2> sceneNodeViewer, 
                ISceneViewer<Vector2> sceneViewer) 
                : base(sceneNode, geometry, material, sceneNodeViewer, sceneViewer)
            {
                ((INotifyPropertyChanged)sceneNode.Geometry).PropertyChanged += OnGeometryPropertyChanged;
            }

            /// <summary>
            /// Detaches the handler from the node's current geometry, so that geometry no longer
            /// calls into this view after it is disposed.
            /// </summary>
            public override void Dispose()
            {
                ((INotifyPropertyChanged)(SceneNode as IGeometryNode<Vector2>)?.Geometry).PropertyChanged -= OnGeometryPropertyChanged;
                base.Dispose();
            }

            protected override bool DoOnSceneNodePropertyChanged(object sender, PropertyChangedEventArgs e, string singlePropertyName)
            {
                // The base handling runs first, and its result is returned unchanged; the hatch
                // work below only adds to it.
                var retValue = base.DoOnSceneNodePropertyChanged(sender, e, singlePropertyName);

                if (singlePropertyName == nameof(Geometry))
                {
                    // Only this event type carries the old and new values needed to move the
                    // subscription from the replaced geometry to its successor.
                    var eventArgs = e as LorsaRa.Common.Events.PropertyChangedEventArgs;
                    if (eventArgs.OldValue is INotifyPropertyChanged notifyPropertyChanged1)
                        notifyPropertyChanged1.PropertyChanged -= OnGeometryPropertyChanged;

                    if (eventArgs.NewValue is INotifyPropertyChanged notifyPropertyChanged)
                        notifyPropertyChanged.PropertyChanged += OnGeometryPropertyChanged;

                    // A new mesh is built for the new geometry instead of reusing the current one,
                    // and it then replaces the view's Geometry.
                    var mesh = Help.CreatePolylineMesh(MaterialsHelper.MeshParameters(Material) as ICurveMeshParameters<Vector2>);
                    var hatch = (Material as SurfaceMaterial<Vector2>)?.Fill as HatchBrush;

                    CreateHatchGeometry(eventArgs.NewValue as IGeometry<Vector2>, mesh, hatch);

                    Geometry = mesh;
                }

                return retValue;
            }

            /// <summary>
            /// Rebuilds the existing mesh in place when any property of the watched geometry
            /// changes, such as its size. It returns without changes if the node has no geometry,
            /// its fill is not a hatch brush, or the view's geometry is not a PolylineMesh.
            /// </summary>
            private void OnGeometryPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var geometryNode = SceneNode as IGeometryNode<Vector2>;
                var geometry = geometryNode?.Geometry;
                var hatch = (geometryNode?.Material as SurfaceMaterial<Vector2>)?.Fill as HatchBrush;
                var mesh = Geometry as PolylineMesh;
                if (geometry == null || hatch == null || mesh == null)
                    return;

                // Both lists must be emptied because the generators pair points from index 0. Any
                // leftover points would otherwise get extra segments.
                mesh.Points.Clear();
                mesh.ChildrenIndexes.Clear();

                CreateHatchGeometry(geometry, mesh, hatch);

                // Cached values are dropped before the change is announced, so listeners read the
                // rebuilt points.
                mesh.InvalidateCachedValues();
                mesh.NotifyMeshChanged();
            }
        }

        /// <summary>
        /// Accepts a node only when it is a geometry node whose material is a SurfaceMaterial with
        /// a HatchBrush fill. Every other case, including a null fill, returns false.
        /// </summary>
        public override bool IsCompatible(ISceneNode<Vector2> sceneNode)
        {
            var surfaceMaterial = (sceneNode as IGeometryNode<Vector2>)?.Material as SurfaceMaterial<Vector2>;
            if (surfaceMaterial?.Fill == null)
                return false;

            return surfaceMaterial.Fill is HatchBrush;
        }

        public override ISceneNodeView<Vector2> CreateView(ISceneNode<Vector2> node, ISceneViewer<Vector2> sceneViewer)
        {
            var geometryNode = node as IGeometryNode<Vector2>;

            var curveMeshParameters = MaterialsHelper.MeshParameters(geometryNode.Material) as ICurveMeshParameters<Vector2>;

            var mesh = Help.CreatePolylineMesh(curveMeshParameters);

            var hatch = (node as IGeometryNode<Vector2>)?.Material as SurfaceMaterial<Vector2>;


            CreateHatchGeometry(geometryNode.Geometry, mesh, hatch?.Fill as HatchBrush);


            return new HatchGeometryNodeView(
                geometryNode, 
                mesh, 
                geometryNode.Material, 
                this, 
                sceneViewer);
        }

        /// <summary>
        /// Appends hatch segments for a rectangle centred on the origin, with spacing d equal to
        /// half the model grid step. The pattern decides the direction of the lines. Every two
        /// consecutive points form one segment. Both lists are expected to start empty, because
        /// segments are indexed from 0 over all points.
        /// </summary>
        public static void GenerateRectangleHatch(Size2 halfSize, HatchPattern hatch, List<Vector2> points, List<IndexPolyline> polylines)
        {
            var d = ApplicationSettings.Instance.GetValue<double>(Helper.ModelGridStepProperty) / 2;

            switch (hatch)
            {
                case HatchPattern.HorizontalLines:
                    // Lines start one step inside the bottom edge and stop before the top edge.
                    // For example, with a half height of 10 and d = 5, lines are drawn at y = -5,
                    // 0 and 5.
                    double y = -halfSize.Height + d;

                    while (y < halfSize.Height)
                    {
                        points.Add(new Vector2(-halfSize.Width, y));
                        points.Add(new Vector2(halfSize.Width, y));

                        y += d;
                    }
                    break;

                case HatchPattern.VerticalLines:
                    double x = -halfSize.Width + d;

                    while (x < halfSize.Width)
                    {
                        points.Add(new Vector2(x, -halfSize.Height));
                        points.Add(new Vector2(x, halfSize.Height));

                        x += d;
                    }
                    break;

                // Builds 45-degree lines, since the direction is (1,1) normalised. The segments
                // are made in three passes that together cover the rectangle.
                case HatchPattern.TiltedLines:
                    x = -halfSize.Width;
                    y = -halfSize.Height;
                    var direction = Vector2.One.Normalized;
                    var intersection = Vector2.Zero;

                    // First pass: from points on the bottom edge, stepping x by d, each line runs
                    // to the top edge. It stops at the first line that would leave through the
                    // right side.
                    do
                    {
                        Line.YValueIntersection(halfSize.Height, 1e-12,
                            new Vector2(x, y),
                            direction,
                            LineTypes.Line,
                            ref intersection);

                        if (intersection.X1 > halfSize.Width)
                            break;

                        points.Add(new Vector2(x, -halfSize.Height));
                        points.Add(intersection);

                        x += d;
                        
                    }
                    while (intersection.X1 <= halfSize.Width);

                    // Second pass: it continues from the x where the first pass stopped. These
                    // lines run from the bottom edge to the right edge until x passes the right
                    // edge.
                    do
                    {
                        Line.XValueIntersection(halfSize.Width, 1e-12,
                            new Vector2(x, y),
                            direction,
                            LineTypes.Line,
                            ref intersection);

                        points.Add(new Vector2(x, -halfSize.Height));
                        points.Add(intersection);

                        x += d;
                    }
                    while (x <= halfSize.Width);

                    // Third pass: lines start on the left edge, one step above the bottom corner.
                    // Each ends on the top edge, or on the right edge when the top crossing lies
                    // past it.
                    y = -halfSize.Height + d;

                    do
                    {
                        var start = new Vector2(-halfSize.Width, y);

                        Line.YValueIntersection(halfSize.Height, 1e-12,
                            start,
                            direction,
                            LineTypes.Line,
                            ref intersection);

                        if (intersection.X1 > halfSize.Width)
                            Line.XValueIntersection(halfSize.Width, 1e-12,
                                start,
                                direction,
                                LineTypes.Line,
                                ref intersection);

                        points.Add(start);
                        points.Add(intersection);

                        y += d;
                    }
                    while (y < halfSize.Height);


                    break;
            }


            // Turns each consecutive pair of points into one two-point segment. For example, 6
            // points give the segments (0,1), (2,3) and (4,5).
            for (int i = 0; i < points.Count; i += 2)
            {
                polylines.Add(new IndexPolyline(i, i + 1));
            }
        }

        /// <summary>
        /// Appends hatch segments that end on an ellipse centred on the origin. Horizontal and
        /// vertical lines use the same grid-based spacing d as the rectangle hatch, but the tilted
        /// pattern uses a fixed 8-degree angular step instead.
        /// </summary>
        public static void GenerateEllipseHatch(Size2 halfSize, HatchPattern hatch, List<Vector2> points, List<IndexPolyline> polylines)
        {
            var d = ApplicationSettings.Instance.GetValue<double>(Helper.ModelGridStepProperty) / 2;

            switch (hatch)
            {
                case HatchPattern.HorizontalLines:
                    double y = -halfSize.Height + d;

                    while (y < halfSize.Height)
                    {
                        // Taking cos(asin(y/h)) gives sqrt(1 - (y/h)^2), the horizontal extent
                        // factor at height y. For example, y/h = 0.5 gives asin = π/6 and a factor
                        // of about 0.866.
                        var temp1 = y / halfSize.Height;

                        temp1 = Math.Asin(temp1);

                        var tempX = Ellipse<Vector2>.PositionX1(halfSize.Width, Math.Cos(temp1));

                        points.Add(new Vector2(-tempX, y));
                        points.Add(new Vector2(tempX, y));

                        y += d;
                    }
                    break;

                case HatchPattern.VerticalLines:
                    double x = -halfSize.Width + d;

                    while (x < halfSize.Width)
                    {
                        // This mirrors the horizontal case: sin(acos(x/w)) equals sqrt(1 -
                        // (x/w)^2), the vertical extent factor at x.
                        var temp1 = x / halfSize.Width;

                        temp1 = Math.Acos(temp1);

                        var tempY = Ellipse<Vector2>.PositionX2(halfSize.Height, Math.Sin(temp1));

                        points.Add(new Vector2(x, -tempY));
                        points.Add(new Vector2(x, tempY));

                        x += d;
                    }
                    break;

                case HatchPattern.TiltedLines:
                    // The ends start at parameter angles 352° and 323°, and they move apart by 8°
                    // each step. Their sum stays 675°, so every chord keeps the same middle angle.
                    // The loop runs while angle1 is above 180°, which gives 22 candidate chords.
                    var angle1 = 2 * Math.PI - AngleHelper.DegreeToRadian(8);
                    var angle2 = 2 * Math.PI + AngleHelper.DegreeToRadian(-37);

                    while (angle1 > Math.PI)
                    {
                        var x1 = Ellipse<Vector2>.PositionX1(halfSize.Width, Math.Cos(angle1));
                        var y1 = Ellipse<Vector2>.PositionX2(halfSize.Height, Math.Sin(angle1));

                        var x2 = Ellipse<Vector2>.PositionX1(halfSize.Width, Math.Cos(angle2));
                        var y2 = Ellipse<Vector2>.PositionX2(halfSize.Height, Math.Sin(angle2));

                        angle1 -= AngleHelper.DegreeToRadian(8);
                        angle2 += AngleHelper.DegreeToRadian(8);

                        // Drops chords whose right end has moved to the left of their left end.
                        if (x2 < x1)
                            continue;

                        points.Add(new Vector2(x1, y1));
                        points.Add(new Vector2(x2, y2));
                    }

                    break;
            }


            for (int i = 0; i < points.Count; i += 2)
            {
                polylines.Add(new IndexPolyline(i, i + 1));
            }
        }

        /// <summary>
        /// Fills the mesh's point and segment lists in place for a rectangle or an ellipse. Any
        /// other geometry leaves the mesh unchanged.
        /// </summary>
        public static void CreateHatchGeometry(IGeometry<Vector2> geometry, PolylineMesh mesh, HatchBrush hatch)
        {
            var points = mesh.Points as List<Vector2>;

            if (geometry is Rectangle<Vector2>)
            {
                var rectangle = geometry as Rectangle<Vector2>;

                GenerateRectangleHatch(rectangle.HalfSize, hatch.HatchPattern, points, mesh.ChildrenIndexes as List<IndexPolyline>);


                // The rectangle hatch is generated around the origin, so every point is shifted by
                // the rectangle's untransformed centre.
                var center = rectangle.NonTransformMiddle;

                for (int i = 0; i < mesh.Points.Count; i++)
                {
                    points[i] += center;
                }
            }

            if (geometry is Ellipse<Vector2>)
            {

                GenerateEllipseHatch((geometry as Ellipse<Vector2>).HalfSize, hatch.HatchPattern, points, mesh.ChildrenIndexes as List<IndexPolyline>);
            }
        }
    }
}
