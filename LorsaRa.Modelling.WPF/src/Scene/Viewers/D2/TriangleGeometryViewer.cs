/*
 * Renders a Triangle's BorderCorners as one closed WPF path figure. Material setup uses an
 * interior flag taken from the triangle's Mode.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class TriangleGeometryViewer : GeometryViewer
	{
		public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
		{
			if (base.IsCompatible(sceneNodeView) == false)
				return false;
			var geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>;
			return null != geometryNode && geometryNode.Geometry is Triangle;
		}

		protected override System.Windows.Media.Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			// corners[0] is read without a length check, so BorderCorners must hold at least one
			// point.
			Vector2[] corners = ((nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Triangle).BorderCorners;
			var result = new PathGeometry();
			var pathFigure = new PathFigure();
			// The figure starts at the first corner and draws to each remaining corner, then
			// appends the start point again. For example, corners A, B, C give segment points B,
			// C, A.
			pathFigure.StartPoint = Helper.Convert(corners[0]);
			var _lines = new PolyLineSegment();
			_lines.IsSmoothJoin = true;
			for (int i = 1; i < corners.Length; i++)
				_lines.Points.Add(Helper.Convert(corners[i]));
			_lines.Points.Add(pathFigure.StartPoint);

			pathFigure.Segments.Add(_lines);
			// IsClosed is set on top of the explicit return to the start point, so WPF treats the
			// figure as a closed shape when filling and stroking.
			pathFigure.IsClosed = true;
			result.Figures.Add(pathFigure);
			return result;
		}

		protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			Triangle triangle = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Triangle;
			// As with the rectangle, Helper.IsInterior on the triangle's Mode decides the interior
			// argument passed with the view's ActualMaterial.
			GeometryViewer.SetupMaterialData(path, (nodeView as GeometryNodeView).ActualMaterial, LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsInterior(triangle.Mode));
		}
	}
}
