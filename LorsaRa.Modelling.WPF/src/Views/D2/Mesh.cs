/*
 * A 2D geometry view drawn as a WPF Path. Construction tags the Path with the scene viewer and
 * adds it to the viewer's Canvas2DViewerHost elements. Dispose removes it from there before the
 * base disposal.
 */
using System.Windows.Shapes;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;

namespace LorsaRa.Modelling.WPF.Views.D2
{
  public class Mesh : GeometryView<Mesh, Vector2>
  {
    public Mesh(IMaterial<Vector2> material, ISceneNodeView<Vector2> sceneNodeView, IGeometryViewer<Mesh, Vector2> viewer, VertexDeclaration vertexDeclaration, Path shape)
      : base(material, sceneNodeView, viewer, vertexDeclaration)
    {
      Shape = shape;
      Shape.Tag = sceneNodeView.SceneViewer;
      (sceneNodeView.SceneViewer.RenderWindowHost as Canvas2DViewerHost).UIElements.Add(Shape);
    }

    public Path Shape { get; private set; }
    /// <summary>
    /// The Path is removed from the canvas host before the reference is cleared and the base view
    /// is disposed.
    /// </summary>
    public override void Dispose()
    {
      (SceneNodeView.SceneViewer.RenderWindowHost as Canvas2DViewerHost).UIElements.Remove(Shape);
      Shape = null;
      base.Dispose();
    }
  }
}
