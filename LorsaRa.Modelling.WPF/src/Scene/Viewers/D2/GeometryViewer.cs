/*
 * Base for 2D viewers that turn a geometry node view into a WPF Path wrapped in a Mesh view.
 * Create asks the subclass for a Geometry, drops null or empty-bounds results, and lets the
 * subclass set fill and stroke from the material. It then freezes the brushes, wraps the path, and
 * positions it at once through EnqueParametersBlockUpdate. The transform comes from the node's
 * global transformation and the geometry's own transformation. For text nodes it also includes an
 * anchor offset and a y-flip compensation, all followed by the scene viewer's WPF view projection.
 * The default Update and OnMaterialPropertyChanged do nothing and return false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using LorsaRa.Modelling;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF.Views.D2;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using View = LorsaRa.Modelling.WPF.Views.D2.Mesh;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public abstract class GeometryViewer : IGeometryViewer<View, Vector2>
	{
        #region Create/Update

        #region Abstract methods
        /// <summary>
        /// Overriden in derived classes to create appropriate geometry
        /// </summary>
        /// <param name="nodeView"></param>
        /// <returns></returns>
        protected abstract Geometry CreateGeometry(ISceneNodeView<Vector2> nodeView);
		/// <summary>
		/// Sets Fill and Stroke on the new path; it runs before Create freezes those brushes.
		/// </summary>
		protected abstract void FillMaterialData(Path path, ISceneNodeView<Vector2> nodeView);
        #endregion

        #region IGeometryViewer<TView, Vector2>
        public Predicate<ISceneNodeView<Vector2>> IsSuitable { get; set; }

        /// <summary>
        /// Default geometry vs. material - check
        /// </summary>
        /// <param name="sceneNodeView"></param>
        /// <returns></returns>
        public virtual bool IsCompatible(ISceneNodeView<Vector2> sceneNodeView)
        {
            // Only views of the generic GeometryNodeView type over Mesh are checked; any other
            // view is reported incompatible.
            GeometryNodeView<View, Vector2> geometryNodeView = sceneNodeView as GeometryNodeView<View, Vector2>;
            if (geometryNodeView != null)
            {
                IGeometry<Vector2> geometry = geometryNodeView.Geometry;
                IMaterial<Vector2> material = geometryNodeView.ActualMaterial;

                return IsCompatible(geometry, material);
            }
            return false;
        }

        public View Create(ISceneNodeView<Vector2> view)
        {
            Geometry geometry = CreateGeometry(view);
            // A null geometry or one whose Bounds is Empty yields no view, so callers must handle
            // a null result.
            if (geometry == null || geometry.Bounds.IsEmpty) // empty -> no data to draw
                return null;

            var path = new Path();
            path.Data = geometry;

            FillMaterialData(path, view);

            // Frozen brushes cannot be modified afterwards; any later material change has to
            // assign new brush objects.
            if (path.Fill != null && path.Fill.CanFreeze)
                path.Fill.Freeze();
            if (path.Stroke != null && path.Stroke.CanFreeze)
                path.Stroke.Freeze();

            View geometryView = new View(null, view, this, null, path);
            // Applies the transform immediately, so the returned view is already positioned.
            EnqueParametersBlockUpdate(geometryView);

            return geometryView;
        }

        IGeometryView<Vector2> IGeometryViewer<Vector2>.Create(ISceneNodeView<Vector2> view)
        {
            return Create(view);
        }

        /// <summary>
        /// A view that is not a Mesh arrives as null at the virtual Update.
        /// </summary>
        public bool Update(IGeometryView<Vector2> viewGeometry)
        {
            return Update(viewGeometry as View);
        }

        public virtual bool OnMaterialPropertyChanged(PropertyChangedEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// The base implementation does nothing and returns false.
        /// </summary>
        public virtual bool Update(View geometryView)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Default check: both a geometry and an effective material must be present.
        /// </summary>
        protected virtual bool IsCompatible(IGeometry<Vector2> geometry, IMaterial<Vector2> material)
        {
            return geometry != null && material != null;
        }
        #endregion

        #region Materials

		/// <summary>
		/// Surface materials map their wire to the stroke and, only when canAddFill is set, their
		/// fill. A ColorBrush fill becomes a SolidColorBrush and an ImageSourceBrush fill becomes
		/// an ImageBrush, both with the material's opacity. Curve materials set the stroke only.
		/// Any other material type leaves the path unchanged.
		/// </summary>
		protected static void SetupMaterialData(Path path, IMaterial<Vector2> material, bool canAddFill)
		{
			if(material is SurfaceMaterial<Vector2>)
			{
				SurfaceMaterial<Vector2> surfaceMaterial = material as SurfaceMaterial<Vector2>;
				SetupCurveMaterialData(path, surfaceMaterial.Wire);
				if (canAddFill)
                {
					if (surfaceMaterial.Fill is ColorBrush)
					{
						path.Fill = new SolidColorBrush((surfaceMaterial.Fill as ColorBrush).Color.Convert()) { Opacity = surfaceMaterial.Fill.Opacity };
					}
					else if (surfaceMaterial.Fill is ImageSourceBrush)
					{
						var imageSourceBrush = surfaceMaterial.Fill as ImageSourceBrush;
						// The relative scale of (1, -1) about (0.5, 0.5) mirrors the image
						// vertically within the filled area.
						path.Fill = new ImageBrush(imageSourceBrush.ImageSource.ToImageSource()) { Opacity = surfaceMaterial.Fill.Opacity,
							RelativeTransform = new ScaleTransform(1,-1,0.5, 0.5) };
					}
				}
			}
			else if(material is CurveMaterial<Vector2>)
			{
				var curveMaterial = material as CurveMaterial<Vector2>;
				SetupCurveMaterialData(path, curveMaterial);
			}

		}

		private static void SetupCurveMaterialData(Path path, CurveMaterial<Vector2> curveMaterial)
		{
			// A null curve material leaves the path without stroke settings.
			if (curveMaterial == null)
				return;

			// Only a ColorBrush gives a stroke brush; other brush types still get the thickness
			// and dashes but no Stroke.
			if (curveMaterial.Fill is ColorBrush)
				path.Stroke = new SolidColorBrush((curveMaterial.Fill as ColorBrush).Color.Convert()) { Opacity = curveMaterial.Fill.Opacity };

			path.StrokeThickness = curveMaterial.Thickness;

			var curveDashStyle = curveMaterial.Style;
			// Dashes are applied only for a non-null, non-solid style whose dash sum exceeds 1 and
			// whose every value is at least 0.001. For example, {2, 1} sums to 3 and is applied,
			// {0.5, 0.4} sums to 0.9 and stays solid, and {3, 0} has a zero entry and stays solid.
			if(curveDashStyle != null)
			{
				if (!curveDashStyle.IsSolid())
				{
					if (curveDashStyle.DashesSum() > 1)
					{
						bool allValuesPositive = true;
						foreach (var value in curveDashStyle.Dashes)
						{
							if (value < 0.001)
							{
								allValuesPositive = false;
								break;
							}
						}

						if (allValuesPositive)
						{
							path.StrokeDashOffset = curveDashStyle.Offset;

							var doubleCollection = new DoubleCollection(curveDashStyle.Dashes);
							// Frozen so the shared dash array cannot be changed after it is
							// assigned to the path.
							doubleCollection.Freeze();
							path.StrokeDashArray = doubleCollection;
						}
					}
				}
			}
		}
        #endregion

		/// <summary>
		/// Computes the full WPF matrix for a Mesh view and assigns it to the shape; other view
		/// types are ignored.
		/// </summary>
		public void EnqueParametersBlockUpdate(IGeometryView<Vector2> geometryView)
        {
			var view = geometryView as View;
            if (view != null)
            {
                ISceneNodeView<Vector2> nodeView = geometryView.SceneNodeView;
                ISceneNode<Vector2> node = geometryView.SceneNodeView.SceneNode;
                ITransformation<Vector2, double> transform = node.GlobalTransformation;

                // The geometry's own transformation is used only when the node is a geometry node
                // whose geometry carries one; otherwise it is null.
                ITransformation<Vector2, double> geometryTransform = ((node as IGeometryNode<Vector2>)?.Geometry
                    as IGeometryWithTransformation<Vector2>)?.Transformation;

                transform = LorsaRa.Math.LinearAlgebra.Helper.AppendIfNotNull(transform, geometryTransform);

                // A default Matrix is identity, so a null combined transformation leaves the shape
                // untransformed apart from the projection.
                var viewTransform = new System.Windows.Media.Matrix();
                if (transform != null)
                    viewTransform = transform.Convert();

                // For text, both operations are prepended, so points are first scaled by the
                // points-to-meter factor with y negated, then shifted by the anchor/alignment
                // offset, then moved by the node transform. The offset is derived from half the
                // content-box size.
                if (nodeView.SceneNode is TextNode<Vector2>)
                {
                    TextNode<Vector2> textNode = nodeView.SceneNode as TextNode<Vector2>;
                    Size2 halfSize = textNode.SizeWithContentBox / 2.0;

                    Vector2 offset = Modelling.Materials.Helper.GetTextGeometryOffset(textNode.Material.Box.Anchor,
							textNode.Material.Box.HorizontalAlignment, halfSize);

                    viewTransform.TranslatePrepend(offset.X1, offset.X2);

                    // here we compensate from the y-mirror transformation that happens
                    // to geometries in the drawing space at the view level in WPF
                    viewTransform.ScalePrepend(Common.Helper.WPFPointToMeter, -Common.Helper.WPFPointToMeter);
                }

				var sceneViewer = nodeView.SceneViewer as SceneViewer;

                var viewProjection = sceneViewer.WPFViewProjection;

                // With WPF's row-vector convention the node transform is applied before the view
                // projection.
                System.Windows.Media.Matrix mat = viewTransform * viewProjection;

                // With an ImageBrush fill the whole shape is transformed, so the image moves with
                // the geometry; otherwise only the geometry data is transformed and the brush
                // follows the transformed bounds.
                if (view.Shape.Fill is ImageBrush)
                    view.Shape.RenderTransform = new MatrixTransform(mat);
                else
                    view.Shape.Data.Transform = new MatrixTransform(mat);
            }
        }

        /// <summary>
        /// Nothing is held per host, so clearing has no work.
        /// </summary>
        public void Clear(IRenderWindowHost sceneViewerHost)
        { }
    }
}
