/*
 * Provides the 3D counterpart of the 2D test viewer. It uses MatrixD3 scaling between meters and
 * pixels and an identity default transformation. Its viewport mapping is built from the attached
 * RenderWindowHost's size, which must already be set.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.Scene
{
  public class UnitTestSceneViewer3D : SceneViewer<Vector3>
  {
    public UnitTestSceneViewer3D(ISceneViewMode<Vector3> sceneViewMode)
     : base(sceneViewMode)
    {
      MeterToPixel = MatrixD3.Scaling(LorsaRa.Common.Helper.MeterToWPFPoint);
      PixelToMeter = MatrixD3.Scaling(LorsaRa.Common.Helper.WPFPointToMeter);
    }

    public override Size2 GetSizeOfCurrentView()
    {
      throw new NotImplementedException();
    }

    public override void OnRendering(object sender, EventArgs e)
    {
      throw new NotImplementedException();
    }

    protected override ITransformation<Vector3, double> CreateDefaultTransformation()
    {
      return MatrixD3.Identity;
    }

    protected override ITransformation<Vector3, double> CreateHomogeneousToViewport()
    {
      // The viewport mapping is built from the 2D size of the host even though the viewer is 3D,
      // so it needs a host attached through AddSceneViewer.
      return MatrixD3.HomogenousToViewport(RenderWindowHost.Size);
    }

    protected override void DisposeViewersCache()
    {
      throw new NotImplementedException();
    }
  }
}
