/*
 * Specialises the scene viewer table for 2D scenes. It frames by the bounding box's own size and
 * position, gives each viewer its own SceneManager, rotates the view a quarter turn in horizontal
 * orientation and places cameras through the inverse of that view.
 */
using System;
using System.Windows.Controls;

using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.D2;
using LorsaRa.Modelling.WPF.Scene;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes.D2;

namespace LorsaRa.Modelling.WPF.Reports
{
  public class SceneViewerContainer2D : SceneViewerContainer<Vector2>
  {
    #region Protected Method
    protected override Vector2 GetSceneSize(IBoundingBox<Vector2> sceneBoundingBox)
    {
      return sceneBoundingBox.Size;
    }

    protected override Vector2 GetSceneCenter(IBoundingBox<Vector2> sceneBoundingBox)
    {
      // The base class treats this value as the centre of the framed area.
      return sceneBoundingBox.Position;
    }

    protected override SceneViewerHost<Vector2> CreateSceneViewer()
    {
      SceneViewerHost viewer = new SceneViewerHost(new SceneManager());
      viewer.CursorNode = null;
      return viewer;
    }

    protected override ICameraNode<Vector2> CreateCamera(double width, double x, double y, ITransformation<Vector2, double> view)
    {
      CameraNode camera = new CameraNode(width);
      // The requested centre is given in view space, so it is mapped back through the inverse
      // view, and the result is appended as a translation to position the camera.
      MatrixD2 matrix = LorsaRa.Math.LinearAlgebra.Helper.ToMatrixD2(view.Inverse);
      Vector2 newOrigin = matrix.TransformPoint(new Vector2(x, y));
      matrix.Append(MatrixD2.Translation(newOrigin));

      camera.Transformation = matrix;
      return camera;
    }

    protected override ITransformation<Vector2, double> GetViewTransformation(ISceneNode<Vector2> scene)
    {
      MatrixD2 m = MatrixD2.Identity;
      // Horizontal orientation rotates by pi/2; vertical uses the identity.
      if (this.Orientation == Orientation.Horizontal)
        m.Rotate(System.Math.PI/2);
      return m;
    }

    protected override RenderWindowContainerBase<Vector2> CreateRenderWindowContainer(
      ISceneViewerHost<Vector2> viewer, string context)
    {
      return new SingleRenderWindowContainer2D(context) { SceneViewerHost = viewer };
    }
    #endregion
  }
}
