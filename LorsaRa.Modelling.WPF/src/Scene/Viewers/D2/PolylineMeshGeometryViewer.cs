/*
 * Renders a PolylineMesh, a shared Points list with one index list per child, as a single WPF
 * PathGeometry holding one open figure per child. The static CreateGeometry does the work and
 * needs no node view. The override only unwraps the node's geometry and passes it in. Material
 * setup passes false as the interior flag, as the single polyline viewer does.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class PolylineMeshGeometryViewer : GeometryViewer
	{
		public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
		{
			if (base.IsCompatible(sceneNodeView) == false)
				return false;
			var geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>;
			return null != geometryNode && geometryNode.Geometry is PolylineMesh;
		}

		public static System.Windows.Media.Geometry CreateGeometry(PolylineMesh polylineMesh)
		{
			var result = new PathGeometry();
			IList<Vector2> points = polylineMesh.Points;
			// Each entry of ChildrenIndexes is a list of indexes into Points, not a list of
			// coordinates.
			foreach (var polylineIndexes in polylineMesh.ChildrenIndexes)
			{
				// A child with fewer than two indexes is skipped. A mesh with no usable child
				// therefore yields an empty PathGeometry rather than null, which differs from the
				// single polyline viewer.
				if (polylineIndexes.Count > 1)
				{
					var pathFigure = new PathFigure();
					// For example, indexes [2, 0, 5] start at points[2] and then draw to points[0]
					// and points[5].
					pathFigure.StartPoint = Helper.Convert(points[polylineIndexes[0]]);
					var _lines = new PolyLineSegment();
					for (int i = 1; i < polylineIndexes.Count; i++)
						_lines.Points.Add(Helper.Convert(points[polylineIndexes[i]]));
					_lines.Freeze();
					pathFigure.Segments.Add(_lines);
					pathFigure.Freeze();
					result.Figures.Add(pathFigure);
				}
			}

			return result;
		}

		protected override System.Windows.Media.Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			var polylineMesh = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as PolylineMesh;
			return CreateGeometry(polylineMesh);
		}

		protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			GeometryViewer.SetupMaterialData(path, (nodeView as GeometryNodeView).ActualMaterial, false);
		}
	}
}
