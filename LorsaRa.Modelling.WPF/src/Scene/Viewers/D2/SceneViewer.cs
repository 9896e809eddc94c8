/*
 * Specialises the generic scene viewer for 2D WPF rendering. Both constructors set meter/pixel
 * scaling matrices from the WPF unit constants. When WorldToViewport changes, DoOnPropertyChanged
 * converts it to a WPF Matrix, raises a flag and forces a redraw. The next OnBeforeRendering asks
 * every node view to queue a parameters block update and then clears the flag. OnRendering and
 * DisposeViewersCache do nothing here.
 */
using System.Windows;
using System.Windows.Media;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.WPF.Scene.Viewers.D2
{
	public class SceneViewer : LorsaRa.Modelling.Scene.Viewers.SceneViewer<Vector2>
	{
		private System.Windows.Media.Matrix _wpfViewProjection;
		private bool _updateViewProjectionMatrix;

		public SceneViewer(ISceneViewMode<LorsaRa.Math.LinearAlgebra.Vector2> sceneViewMode)
			: base(sceneViewMode)
		{
			// Instance MeterToPixel and PixelToMeter get the same scalings that the static
			// constructor stores in the static fields.
			MeterToPixel = MatrixD2.Scaling(Common.Helper.MeterToWPFPoint);
			PixelToMeter = MatrixD2.Scaling(Common.Helper.WPFPointToMeter);
		}

		static SceneViewer()
		{
			_meterToPixel = MatrixD2.Scaling(Common.Helper.MeterToWPFPoint);
			_pixelToMeter = MatrixD2.Scaling(Common.Helper.WPFPointToMeter);
		}

		public System.Windows.Media.Matrix WPFViewProjection
		{
			get { return _wpfViewProjection; }
		}

		public override Size2 GetSizeOfCurrentView()
		{
			IBoundingBox<Vector2> sceneRect = SceneBoundingBox;
			// Without a camera or bounding box, or with a zero half size, there is nothing to
			// measure and Size2.Zero is returned.
			if (null == Camera || sceneRect == null || sceneRect.HalfSize.IsZero)
				return Size2.Zero;

			// The box is transformed by the camera's view. Its half-size aspect ratio X1 / X2 is
			// passed to the camera, and the viewport size returned is scaled from meters to WPF
			// points.
			sceneRect.Transform(Camera.View);
			Size2 result = Camera.GetViewportSize(sceneRect.HalfSize.X1 / sceneRect.HalfSize.X2) * Common.Helper.MeterToWPFPoint;

			// A NaN dimension is mapped to Size2.Zero, so callers never receive NaN sizes.
			if (double.IsNaN(result.Width) || double.IsNaN(result.Height))
				result = Size2.Zero;
			return result;
		}

		public override void OnBeforeRendering(object sender, System.EventArgs e)
		{
			base.OnBeforeRendering(sender, e);

			// The flag is set by DoOnPropertyChanged when WorldToViewport changes. One matrix
			// change therefore triggers one round of per-view updates at the next frame, not one
			// per property notification.
			if (_updateViewProjectionMatrix)
			{
				var allSceneNodeViews = AllSceneNodeViews;
				if (null != allSceneNodeViews)
				{
					foreach (ISceneNodeView<Vector2> sceneNodeView in allSceneNodeViews)
						sceneNodeView.EnqueGeometryViewsParametersBlockUpdate();
				}

				_updateViewProjectionMatrix = false;
			}
		}

		public override void OnRendering(object sender, System.EventArgs e)
		{
		}

		protected override ITransformation<Vector2, double> CreateHomogeneousToViewport()
		{
			// The homogeneous-to-viewport mapping is rebuilt from the current size of the render
			// window host.
			return MatrixD2.HomogenousToViewport(RenderWindowHost.Size);
		}

		protected override void DisposeViewersCache()
		{
		}

		protected override ITransformation<Vector2, double> CreateDefaultTransformation()
		{
			return MatrixD2.Identity;
		}

		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			if (propertyName == nameof(WorldToViewport))
			{
				// The converted matrix is stored before the flag and the redraw request, so
				// WPFViewProjection already holds the new value when the next OnBeforeRendering
				// runs.
				_wpfViewProjection = Helper.Convert(WorldToViewport);
				_updateViewProjectionMatrix = true;
				ForceRedraw();
			}
		}

		static private ITransformation<Vector2, double> _meterToPixel;
		static private ITransformation<Vector2, double> _pixelToMeter;
	}
}
