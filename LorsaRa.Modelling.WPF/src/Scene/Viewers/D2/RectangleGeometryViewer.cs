/*
 * Renders a Rectangle geometry as an axis-aligned WPF RectangleGeometry. Its interior flag for
 * material setup is chosen from the rectangle's Mode.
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
using Rectangle = LorsaRa.Math.LinearAlgebra.Geometry.D2.Rectangle;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class RectangleGeometryViewer : GeometryViewer
	{
		public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
		{
			if (base.IsCompatible(sceneNodeView) == false)
				return false;
			var geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>;
			return null != geometryNode && geometryNode.Geometry is Rectangle;
		}

		protected override System.Windows.Media.Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			var rect = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Rectangle;
			// The rectangle is described by a centre and a half size, so the Rect's left and top
			// are the centre minus the half size and its extent is twice the half size.
			var hs = rect.HalfSize;
			var amXY = rect.NonTransformMiddle;
			// Example: with amXY at (5, 3) and hs 2 by 1, the result is Rect(3, 2, 4, 2).
			return new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(amXY.X1 - hs.Width, amXY.X2 - hs.Height, hs.Width * 2.0d, hs.Height * 2.0d));
		}

		protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			Rectangle rect = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Rectangle;
			// The interior argument comes from Helper.IsInterior on the rectangle's Mode, whereas
			// the polyline viewers always pass false.
			GeometryViewer.SetupMaterialData(path, (nodeView as GeometryNodeView).ActualMaterial, LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsInterior(rect.Mode));
		}
	}
}
