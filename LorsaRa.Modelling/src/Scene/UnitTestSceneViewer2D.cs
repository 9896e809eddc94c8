/*
 * Provides a 2D scene viewer for tests. It converts between meters and pixels with uniform scaling
 * matrices and starts from an identity view transformation. The viewport mapping uses the host's
 * Size, so a RenderWindowHost must be attached before that mapping is created.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Common.Colors;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene
{
  public class UnitTestSceneViewer2D : SceneViewer<Vector2>
  {
    public UnitTestSceneViewer2D(ISceneViewMode<Vector2> sceneViewMode)
     : base(sceneViewMode)
    {
      MeterToPixel = MatrixD2.Scaling(LorsaRa.Common.Helper.MeterToWPFPoint);
      PixelToMeter = MatrixD2.Scaling(LorsaRa.Common.Helper.WPFPointToMeter);
    }

    public override Size2 GetSizeOfCurrentView()
    {
      throw new NotImplementedException();
    }

    public override void OnRendering(object sender, EventArgs e)
    {
      throw new NotImplementedException();
    }

    protected override ITransformation<Vector2, double> CreateDefaultTransformation()
    {
      return MatrixD2.Identity;
    }

    protected override ITransformation<Vector2, double> CreateHomogeneousToViewport()
    {
      // RenderWindowHost is set by the host's AddSceneViewer, so this call depends on the viewer
      // having been added to a host first.
      return MatrixD2.HomogenousToViewport(RenderWindowHost.Size);
    }

    protected override void DisposeViewersCache()
    {
      throw new NotImplementedException();
    }
  }

}
