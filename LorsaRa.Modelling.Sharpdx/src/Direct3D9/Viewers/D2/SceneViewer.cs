/*
 * Scene viewer for 2D Direct3D 9 rendering. It starts with identity view and projection matrices,
 * no culling, and scaling matrices between meters and WPF points. It keeps the SharpDX view matrix
 * in step with View changes and with the rendering offset, and the projection matrix with
 * Projection changes. It also reports the size of the current view in WPF points, taken from the
 * camera and the scene bounds.
 */
using LorsaRa.Common;
using LorsaRa.Common.WPF;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using SharpDX.Direct3D9;
using System;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers.D2
{
  public class SceneViewer : SceneViewer<Vector2>
  {
    public SceneViewer(ISceneViewMode<Vector2> sceneViewMode)
      : base(sceneViewMode)
    {
      this.SharpDXView = LorsaRa.Modelling.Sharpdx.Helper.RawMatrixIdentity;
      this.SharpDXProjection = LorsaRa.Modelling.Sharpdx.Helper.RawMatrixIdentity;
      this.DefaultSettings.Cull = Cull.None;
      this.MeterToPixel = MatrixD2.Scaling(LorsaRa.Common.Helper.MeterToWPFPoint);
      this.PixelToMeter = MatrixD2.Scaling(LorsaRa.Common.Helper.WPFPointToMeter);
    }

    public override Size2 GetSizeOfCurrentView()
    {
      IBoundingBox<Vector2> sceneBoundingBox = this.SceneBoundingBox;
      // With no camera, no scene bounds, or a zero half size, the view size is reported as zero.
      if (this.Camera == null || sceneBoundingBox == null || sceneBoundingBox.HalfSize.IsZero)
        return Size2.Zero;
      // The bounds are brought into camera space before the aspect ratio is taken from them.
      sceneBoundingBox.Transform(this.Camera.View);
      // The aspect ratio is the half size's X1 divided by X2, so a half size of (4, 2) gives 2;
      // the camera's viewport size is then scaled from meters to WPF points.
      Size2 s = this.Camera.GetViewportSize(sceneBoundingBox.HalfSize.X1 / sceneBoundingBox.HalfSize.X2) * LorsaRa.Common.Helper.MeterToWPFPoint;
      // A NaN component, which the division can produce, is reported as a zero size instead.
      if (double.IsNaN(s.Width) || double.IsNaN(s.Height))
        s = Size2.Zero;
      return s;
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      // Property names are compared as literal strings, so only "View" and "Projection" trigger a
      // matrix refresh.
      if (propertyName == "View")
        this.UpadteSharpdxView();
      else if (propertyName == "Projection")
        this.SharpDXProjection = LorsaRa.Modelling.Sharpdx.Helper.ToSharpDXMatrix(this.Projection);
    }

    protected override ITransformation<Vector2, double> CreateHomogeneousToViewport() => MatrixD2.HomogenousToViewport(this.RenderWindowHost.Size);

    protected override ITransformation<Vector2, double> CreateDefaultTransformation() => MatrixD2.Identity;

    protected override void DoOnRenderingOffsetChanged()
    {
      base.DoOnRenderingOffsetChanged();
      // A changed offset alters the effective view, so the SharpDX view matrix is rebuilt.
      this.UpadteSharpdxView();
    }

    private void UpadteSharpdxView()
    {
      // A zero offset uses View as is. Otherwise View is combined with a translation by the
      // negated offset, so an offset of (10, 5) shifts points by (-10, -5).
      ITransformation<Vector2, double> transformation = this.RenderingOffset.IsZero ? this.View : LorsaRa.Math.LinearAlgebra.Helper.AppendIfNotNull<Vector2>(MatrixD2.Translation(-this.RenderingOffset), this.View);
      this.SharpDXView = LorsaRa.Modelling.Sharpdx.Helper.ToSharpDXMatrix(transformation);
    }
  }
}
