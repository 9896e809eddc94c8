/*
 * Draws Point geometry nodes as a tiny filled ellipse at the origin. The point's position is never
 * read here, so placement comes entirely from the node transform that the base class applies. Only
 * a PointMaterial with a ColorBrush fill produces any paint.
 */
using System;
using System.Windows;
using System.Windows.Media;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using Point = LorsaRa.Math.LinearAlgebra.Geometry.D2.Point;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class PointGeometryViewer : GeometryViewer
	{
        public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
        {
            if (!base.IsCompatible(sceneNodeView))
                return false;

            IGeometryNode<Vector2> geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>; ;
            return (geometryNode != null && geometryNode.Geometry is Point);
        }

        protected override Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
        {
			var geometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Point;

			// The radius of 0.001 in both axes keeps the bounds non-empty, so Create does not
			// discard the point.
			return new EllipseGeometry(new System.Windows.Point(), 0.001, 0.001);
        }

        protected override void FillMaterialData(System.Windows.Shapes.Path path, ISceneNodeView<Vector2> nodeView)
		{
			var geometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Point;
			var material = (nodeView as GeometryNodeView).ActualMaterial;

			// The fill uses the color without the brush opacity, and no stroke is set, so other
			// material types leave the point unpainted.
			if((material as PointMaterial<Vector2>)?.Fill is ColorBrush)
				path.Fill = new SolidColorBrush(((material as PointMaterial<Vector2>).Fill as ColorBrush).Color.Convert());
		}
	}
}
