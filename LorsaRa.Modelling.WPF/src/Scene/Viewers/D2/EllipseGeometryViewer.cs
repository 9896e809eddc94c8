/*
 * Builds WPF geometry for scene nodes whose geometry is an Ellipse. A full ellipse becomes an
 * EllipseGeometry centered at the origin with the half size as radii. An arc is drawn from its
 * start point to its end point and flattened into line segments. Node placement comes from the
 * transform that the base class applies. Fill is added only when the ellipse's mode counts as
 * interior.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Scene.Views.D2;
using LorsaRa.Common.WPF;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using Ellipse = LorsaRa.Math.LinearAlgebra.Geometry.D2.Ellipse;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
    public class EllipseGeometryViewer : GeometryViewer
	{
        /// <summary>
        /// Requires the base geometry/material check and an Ellipse geometry; CreateGeometry and
        /// FillMaterialData cast without null checks on this basis.
        /// </summary>
        public override bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
        {
            if (!base.IsCompatible(sceneNodeView))
                return false;

            IGeometryNode<Vector2> geometryNode = sceneNodeView.SceneNode as IGeometryNode<Vector2>; ;
            return (geometryNode != null && geometryNode.Geometry is Ellipse);
        }

        protected override Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView)
		{
			var localGeometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Ellipse;
			var halfSize = localGeometry.HalfSize;


			if(localGeometry.IsArc)
            {
                var ellipse = localGeometry;

                // Evaluates the ellipse's parametric positions at the arc interval's from and to
                // values, with the second parameter fixed at 1.0, to get the arc's two end points.
                var startEnd = new List<Vector2>(2);
                ((IParametricSurface<Vector2>)ellipse).Positions(false, new[] {
                    new Vector2(ellipse.ArcInterval.FromValue, 1.0),
                    new Vector2(ellipse.ArcInterval.ToValue, 1.0) },
                    startEnd);
                
                var start = startEnd[0].Convert();
                var end = startEnd[1].Convert();

                // Picks the large-arc flag from the interval span; for example, from 0 to 4 the
                // span of 4 exceeds pi, so WPF draws the longer of the two candidate arcs.
                var isLarge = (ellipse.ArcInterval.ToValue - ellipse.ArcInterval.FromValue > System.Math.PI);

                // The arc uses zero rotation, a clockwise sweep and is stroked; the radii are the
                // ellipse's half width and half height.
                ArcSegment arc = new ArcSegment(end, new System.Windows.Size(halfSize.Width, halfSize.Height), 0, isLarge, SweepDirection.Clockwise, true);

                var path = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                pathFigure.StartPoint = start;

                pathFigure.Segments.Add(arc);
                path.Figures.Add(pathFigure);

                // Flattening with a relative tolerance of 0.01 gives a polyline approximation
                // rather than a true arc segment.
                return path.GetFlattenedPathGeometry(0.01, ToleranceType.Relative);
            }
			
			// here we must use RadiusX, RadiusY instead of HalfSize, otherwise rendering as Mesh does not work properly with transformations
			return new EllipseGeometry(new System.Windows.Point(0,0), halfSize.Width, halfSize.Height);
		}

        protected override void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView)
		{
			var localGeometry = (nodeView.SceneNode as IGeometryNode<Vector2>).Geometry as Ellipse;

			// Fill is allowed only when the geometry mode counts as interior, so outline-only
			// ellipses receive a stroke alone.
			GeometryViewer.SetupMaterialData(path, ((GeometryNodeView)nodeView).ActualMaterial,
				LorsaRa.Math.LinearAlgebra.Geometry.Helper.IsInterior(localGeometry.Mode));
		}
	}
}
