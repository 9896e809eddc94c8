/*
 * Turns Polygon geometry nodes into a closed WPF PathGeometry with one figure. The figure starts
 * at the first vertex, runs a polyline through the remaining vertices, and returns to the start.
 * Polygons with fewer than two points produce null, which the base Create treats as nothing to
 * draw. Fill is applied only when the polygon's mode counts as interior.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using Polygon = LorsaRa.Math.LinearAlgebra.Geometry.D2.Polygon;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
    public class PolygonGeometryViewer : GeometryViewer
    {
        public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
        {
            if (!base.IsCompatible(sceneNodeView))
                return false;

            IGeometryNode<Vector2> geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>;
            return (geometryNode != null && geometryNode.Geometry is Polygon);
        }

        protected override Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
        {
            var localGeometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Polygon;
            var points = localGeometry.Points;

            // Zero or one point gives no geometry; the base Create then returns no view.
            if (points.Count > 1)
            {
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFig = new PathFigure();
                pathFig.StartPoint = points[0].Convert();

                PolyLineSegment polyLine = new PolyLineSegment();
                // For points A, B and C the figure starts at A and the polyline visits B, C and
                // then A. The closing point is added explicitly rather than by setting the
                // figure's IsClosed.
                for (int i = 1; i < points.Count; ++i)
                {
                    polyLine.Points.Add(points[i].Convert());
                }
                polyLine.Points.Add(pathFig.StartPoint);
                // The segment and figure are frozen, so the geometry cannot be edited after
                // creation.
                polyLine.Freeze();

                pathFig.Segments.Add(polyLine);
                pathFig.Freeze();
                pathGeometry.Figures.Add(pathFig);

                return pathGeometry;
            }
            return null;
        }

        protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
        {
            var polygon = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Polygon;

            // Fill is allowed only for interior modes; otherwise only the wire stroke is set.
            GeometryViewer.SetupMaterialData(path, ((GeometryNodeView)nodeView).ActualMaterial,
                LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsInterior(polygon.Mode));
        }
    }
}
