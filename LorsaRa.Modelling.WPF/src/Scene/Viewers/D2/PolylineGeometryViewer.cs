/*
 * Turns a scene node whose geometry is a Polyline into a WPF path. IsCompatible filters nodes by
 * geometry type after the base check. CreateGeometry builds one open figure from the polyline's
 * points. FillMaterialData then styles the resulting Path from the view's ActualMaterial, always
 * passing false as the interior flag.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;
using Polyline = LorsaRa.Math.LinearAlgebra.Geometry.D2.Polyline;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class PolylineGeometryViewer : GeometryViewer
	{
		public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
		{
			if (base.IsCompatible(sceneNodeView) == false)
				return false;
			var geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>;
			return null != geometryNode && geometryNode.Geometry is Polyline;
		}

		protected override Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			var polyline = ((nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Polyline).Points;
			// Fewer than two points cannot form a segment, so null is returned instead of a
			// geometry. For example, 3 points give a start point plus a PolyLineSegment holding
			// the other 2.
			if (polyline.Count > 1)
			{
				var result = new PathGeometry();
				var pathFigure = new PathFigure();
				pathFigure.StartPoint = Helper.Convert(polyline[0]);
				var _lines = new PolyLineSegment();
				// Point 0 is already the figure's start point, so the segment takes points 1 to
				// Count-1.
				for (int i = 1; i < polyline.Count; i++)
					_lines.Points.Add(Helper.Convert(polyline[i]));
				// Freezing the segment and figure makes them unmodifiable WPF objects once built.
				_lines.Freeze();
				pathFigure.Segments.Add(_lines);
				pathFigure.Freeze();
				result.Figures.Add(pathFigure);
				return result;
			}

			return null;
		}

		protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			Polyline polyline = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Polyline;
			GeometryViewer.SetupMaterialData(path, (nodeView as GeometryNodeView).ActualMaterial, false);
		}
	}
}
