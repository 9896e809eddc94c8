/*
 * Specialises the scene viewer table for 3D scenes. It frames using only the X and Y parts of the
 * bounding box, creates orthographic cameras placed through the inverse view and uses the identity
 * view, so orientation does not rotate the 3D content.
 */
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.D3;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.WPF.Reports
{
  public class SceneViewerContainer3D : SceneViewerContainer<Vector3>
  {
    #region Protected Method
    protected override Vector2 GetSceneSize(IBoundingBox<Vector3> sceneBoundingBox)
    {
      // Depth is dropped, so the framing ignores the Z extent.
      return sceneBoundingBox.Size.X12;
    }

    protected override Vector2 GetSceneCenter(IBoundingBox<Vector3> sceneBoundingBox)
    {
      return sceneBoundingBox.Position.X12;
    }
    #endregion

    #region Protected Method
    protected override SceneViewerHost<Vector3> CreateSceneViewer()
    {
      // Unlike the 2D version, no SceneManager is passed to the host.
      SceneViewerHost viewer = new SceneViewerHost(null);      
      viewer.CursorNode = null;
      return viewer;
    }

    protected override ICameraNode<Vector3> CreateCamera(double width, double x, double y, ITransformation<Vector3, double> view)
    {
      OrthographicCameraNode camera = new OrthographicCameraNode(
        Vector3.Zero, Vector3.E3, Vector3.E2, 0.5, 0.125, 1000.0);
      // The width computed by the base class sets how much of the scene the orthographic camera
      // shows.
      camera.Width = width;

      ITransformation<Vector3, double> inverseView = view.Inverse;
      // Maps the view-space centre back through the inverse view and appends it as a translation,
      // in the same way as the 2D camera.
      camera.Transformation = inverseView.Append(MatrixD3.Translation(inverseView.TransformPoint(new Vector3(x, y, 0.0))));

      return camera;
    }

    protected override ITransformation<Vector3, double> GetViewTransformation(ISceneNode<Vector3> scene)
    {
      // Always the identity, so the bounding box keeps its orientation; the base class still
      // clones it through TransformClone.
      return MatrixD3.Identity;
    }

    protected override RenderWindowContainerBase<Vector3> CreateRenderWindowContainer(
      ISceneViewerHost<Vector3> viewer, string context)
    {
      return new SingleRenderWindowContainer3D(context) { SceneViewerHost = viewer };
    }
    #endregion
  }
}
