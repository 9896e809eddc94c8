/*
 * Provides the three-dimensional scene viewer for the SharpDX backend. It keeps SharpDX copies of
 * the View and Projection matrices in step with their property changes; brush viewers upload these
 * copies to their effects. It builds the homogeneous-to-viewport transform from the host size and
 * converts between meters and WPF points by uniform scaling. Zooming and the visible-area size are
 * passed to the Camera.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Sharpdx.Views;
using ITransformation3D = LorsaRa.Math.LinearAlgebra.ITransformation<LorsaRa.Math.LinearAlgebra.Vector3, double>;
using MatrixD3 = LorsaRa.Math.LinearAlgebra.MatrixD3;
using Matrix3D = SharpDX.Matrix;
using LorsaRa.Common;
using System.Diagnostics.CodeAnalysis;

namespace LorsaRa.Modelling.Sharpdx.Scene.D3.Viewers
{
    public class SceneViewer : SceneViewer<Vector3>
    {
        #region Constructors

        public SceneViewer(Modelling.Scene.ISceneViewMode<Vector3> sceneViewMode)
            : base(sceneViewMode)
        {
            // Both SharpDX matrices start as identity so they are valid before the first View or
            // Projection change arrives.
            SharpDXView = Matrix3D.Identity;
            SharpDXProjection = Matrix3D.Identity;
        }

        #endregion

        #region Properties Accessors

        public override ITransformation3D MeterToPixel
        {
            // A uniform scaling by the meter-to-WPF-point factor; PixelToMeter uses the inverse
            // factor.
            get { return MatrixD3.Scaling(LorsaRa.Common.Helper.MeterToWPFPoint); }
        }

        public override ITransformation3D PixelToMeter
        {
            get { return MatrixD3.Scaling(LorsaRa.Common.Helper.WPFPointToMeter); }
        }

        #endregion

        #region Zoom

        public override void Zoom(IBoundingBox<Vector3> boundingBox, SizeModes3D sizeMode, double aspectRatio)
        {
            if (boundingBox == null || Camera == null)
                return;

            // A box with zero half-size has no extent to fit, so zooming is skipped instead of
            // being passed to the camera.
            if (boundingBox.HalfSize.IsZero)
                return;

            Camera.Zoom(boundingBox, Padding, sizeMode, aspectRatio);
        }

        #endregion

        #region GetSizeOfCurrentView

        public override Size2 GetSizeOfCurrentView()
        {
            // Calculate the area that is visible at the current zoom value.
            IBoundingBox<Vector3> boundingBox = SceneBoundingBox;

            if (Camera == null || boundingBox == null || boundingBox.Size.IsZero)
                return Size2.Zero;

            // Transform bounding box according to camera
            boundingBox.Transform(Camera.View);

            // The aspect ratio given to the camera is the first size component over the second,
            // for example 2 for a box 4 wide and 2 high; the viewport size is then converted from
            // meters to WPF points, and a NaN result is reported as Size2.Zero.
            Size2 size = Camera.GetViewportSize(boundingBox.Size.X1/boundingBox.Size.X2) * LorsaRa.Common.Helper.MeterToWPFPoint;
            
            if(double.IsNaN(size.Width) || double.IsNaN(size.Height))
                size = Size2.Zero;

            return size;
        }

        #endregion

        #region Overridden Methods

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Property names are matched as strings, so renaming View or Projection would stop the
            // SharpDX copies from updating.
            if (propertyName == "View")
            {
                SharpDXView = Helper.ToSharpDXMatrix(View);
            }
            else if (propertyName == "Projection")
            {
                SharpDXProjection = Helper.ToSharpDXMatrix(Projection);
            }
        }

        protected override ITransformation3D CreateHomogeneousToViewport()
        {
            // Maps x from [-1, 1] to [0, width] and y from [1, -1] to [0, height] in row-vector
            // form, leaving z unchanged. For an 800 by 600 host eyeX is 400 and eyeY is 300, so x
            // = -1 gives 0, x = 1 gives 800, y = 1 gives 0 and y = -1 gives 600. The x translation
            // in the last row is eyeZ, which equals eyeX.
            double eyeX = SceneViewerHost.Size.Width / 2.0;
            double eyeY = SceneViewerHost.Size.Height / 2.0;
            double eyeZ = eyeX;

            return new MatrixD3(eyeX, 0, 0, 0,
                                0, -eyeY, 0, 0,
                                0, 0, 1, 0, 
                                eyeZ, eyeY, 0, 1);
        }

        protected override void InitializeMatrices(bool viewMatrix)
        {
            HomogeneousToViewport = MatrixD3.Identity;
            Projection = MatrixD3.Identity;

            // View is reset only on request, so callers can reset projection state and keep the
            // current view.
            if (viewMatrix)
                View = MatrixD3.Identity;
        }

        #endregion
    }
}
