/*
 * A 2D scene viewer that keeps SharpDX copies of its View and Projection matrices and maps between
 * meters and WPF points with a fixed scale. Zooming and viewport sizing both go through the Camera
 * and give up on a missing or zero-sized bounding box. View and Projection changes arrive through
 * DoOnPropertyChanged, which refreshes SharpDXView and SharpDXProjection.
 * CreateHomogeneousToViewport turns normalized device coordinates into host pixels.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Scene;
using LorsaRa.Common;
using LorsaRa.Modelling.Scene.Nodes;
using System.Windows.Media;
using SharpDX.Direct3D9;
using Matrix = SharpDX.Matrix;

namespace LorsaRa.Modelling.Sharpdx.Scene.D2.Viewers
{
    public class SceneViewer : SceneViewer<Vector2>
    {
        public SceneViewer(ISceneViewMode<Vector2> sceneViewMode) : base(sceneViewMode)
        {
            // Both SharpDX matrices start as identity so they hold valid values before any View or
            // Projection change is reported.
            SharpDXView = Matrix.Identity;
            SharpDXProjection = Matrix.Identity;
        }

        public override ITransformation<Vector2, double> MeterToPixel
        {
            get { return (ITransformation<Vector2, double>)MatrixD2.Scaling(LorsaRa.Common.Helper.MeterToWPFPoint); }
        }

        public override ITransformation<Vector2, double> PixelToMeter
        {
            get { return (ITransformation<Vector2, double>)MatrixD2.Scaling(LorsaRa.Common.Helper.WPFPointToMeter); }
        }

        public override void Zoom(IBoundingBox<Vector2> boundingBox, SizeModes3D sizeMode, double aspectRatio)
        {
            // A null box, a missing camera or a box with zero half size cannot be framed, so the
            // zoom is silently skipped.
            if ((object)boundingBox == null || (object)Camera == null || boundingBox.HalfSize.IsZero)
                return;
            Camera.Zoom(boundingBox, Padding, sizeMode, aspectRatio);
        }

        public override Size2 GetSizeOfCurrentView()
        {
            IBoundingBox<Vector2> boundingBox = SceneBoundingBox;
            if ((object)Camera == null || (object)boundingBox == null || boundingBox.HalfSize.IsZero)
                return Size2.Zero;
            boundingBox.Transform(Camera.View);
            // The aspect ratio passed to the camera is the box's half width over half height, so a
            // half size of 4 by 2 asks for a 2:1 viewport. The result is then scaled from meters
            // to WPF points.
            Size2 size2 = Camera.GetViewportSize(boundingBox.HalfSize.X1 / boundingBox.HalfSize.X2) * LorsaRa.Common.Helper.MeterToWPFPoint;
            // A NaN in either dimension is reported as an empty size instead of being passed on.
            if (double.IsNaN(size2.Width) || double.IsNaN(size2.Height))
                size2 = Size2.Zero;
            return size2;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);
            // The base handles the notification first, then the matching SharpDX matrix is rebuilt
            // from the new value.
            if (propertyName == nameof(View))
                SharpDXView = Helper.ToSharpDXMatrix(View);
            else if (propertyName == nameof(Projection))
                SharpDXProjection = Helper.ToSharpDXMatrix(Projection);
        }

        protected override ITransformation<Vector2, double> CreateHomogeneousToViewport()
        {
            Size2 size = SceneViewerHost.Size;
            double width = size.Width;
            double height = SceneViewerHost.Size.Height;
            double left = 0.0;
            double top = 0.0;
            double halfWidth = width / 2.0;
            double halfHeight = height / 2.0;
            double centerX = left + halfWidth;
            // With scales halfWidth and -halfHeight and offsets centerX and top + halfHeight, x in
            // [-1, 1] lands on [0, width] and y is flipped onto [height, 0]. For an 800 by 600
            // host, (1, 1) maps to (800, 0) and (-1, -1) maps to (0, 600).
            return (ITransformation<Vector2, double>)new MatrixD2(halfWidth, 0.0, 0.0, 0.0, -halfHeight, 0.0, centerX, top + halfHeight, 1.0);
        }

        protected override void InitializeMatrices(bool viewMatrix)
        {
            HomogeneousToViewport = (ITransformation<Vector2, double>)MatrixD2.Identity;
            Projection = (ITransformation<Vector2, double>)MatrixD2.Identity;
            // Projection and the viewport mapping are always reset, but View is reset only when
            // viewMatrix is true.
            if (!viewMatrix)
                return;
            View = (ITransformation<Vector2, double>)MatrixD2.Identity;
        }
    }
}
