/*
 * Draws Line geometry nodes as a WPF LineGeometry that is stroked only, never filled. When the
 * line's direction has a zero component, the end point is shifted by a tiny epsilon so that the
 * line is never exactly vertical or horizontal.
 */
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using Line = LorsaRa.Math.LinearAlgebra.Geometry.D2.Line;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class LineGeometryViewer : GeometryViewer
	{
        private const float FloatEpsilon = 1e-6f;

        public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
        {
            if (!base.IsCompatible(sceneNodeView))
                return false;

            IGeometryNode<Vector2> geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>; ;
            return (geometryNode != null && geometryNode.Geometry is Line);
        }

        protected override Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			var localGeometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Line;
			var start = localGeometry.Start.Convert();
			var end = localGeometry.End.Convert();

            // For example, a line from (0,0) to (0,5) has X1 equal to 0, so the end becomes (1e-6,
            // 5); a line from (0,0) to (5,0) gets its end Y shifted instead. Lines with both
            // components non-zero are left unchanged.
            var direction = localGeometry.Direction;
            if (direction.X1 == 0.0)
                end.X += FloatEpsilon;
            else if (direction.X2 == 0.0)
                end.Y += FloatEpsilon;

            return new LineGeometry(start, end);
        }

        protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			var localGeometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry;

			// Fill is always disabled for lines, so only the curve stroke settings apply.
			GeometryViewer.SetupMaterialData(path, ((GeometryNodeView)nodeView).ActualMaterial, false);
		}
	}
}
