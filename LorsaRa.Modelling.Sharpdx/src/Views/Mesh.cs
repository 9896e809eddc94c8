/*
 * A geometry view backed by Direct3D vertex data. It holds a reference-counted VerticesStorage and
 * a world matrix taken from its scene node. Assigning VerticesStorage takes a reference on the new
 * storage and releases the old one, so ClearBuffers and Dispose drop only this mesh's hold.
 * UpdateTransformation copies the node's global transform, or identity when it has none, and flags
 * every brush effect to refresh its parameters.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.Parameters;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Sharpdx.Scene;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx;
using LorsaRa.Common;
using LorsaRa.Modelling.Materials;
using Matrix = SharpDX.Matrix;
using Vector2 = SharpDX.Vector2;
using Vector3 = SharpDX.Vector3;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Views
{
  #region Mesh<V> class

  public class Mesh<V> : GeometryView<Mesh<V>,
    Effect<V>, V, IGeometryViewer<Mesh<V>, V>>
    where V : struct, LorsaRa.Math.LinearAlgebra.IVector<V, double>
  {
    #region Fields

    private VerticesStorage _verticesStorage = null;

    #endregion // Fields

    #region Constructors

    public Mesh(IMaterial<V> material, ISceneNodeView<V> sceneNodeView,
      IGeometryViewer<Mesh<V>, V> viewer, ISceneViewer<V>
      sceneViewer, VertexDeclaration vertexDeclaration)
      : base(material, sceneNodeView, viewer, sceneViewer, vertexDeclaration)
    { }

    #endregion // Constructors

    #region Properties

    #region SceneViewer

    /// <summary>
    /// Null when the base scene viewer is not the SharpDX SceneViewer&lt;V&gt;.
    /// </summary>
    public SceneViewer<V> SceneViewer
    {
      get { return base.SceneViewer as SceneViewer<V>; }
    }

    #endregion // SceneViewer

    #region VerticesStorage

    public VerticesStorage VerticesStorage
    {
      get
      {
        return _verticesStorage;
      }
      set
      {
        // Reassigning the same storage returns early, so its reference count is not changed twice.
        if (_verticesStorage == value)
          return;

        // The old storage is released before the new one is referenced.
        if (_verticesStorage != null)
          ((IRefSupport)_verticesStorage).Unref(true);

        _verticesStorage = value;

        if (_verticesStorage != null)
          ((IRefSupport)_verticesStorage).Ref();
      }
    }

    #endregion // VerticesStorage

    #region Transformation

    public Matrix Transformation
    {
      get;
      set;
    }

    #endregion // Transformation

    #endregion // Properties

    #region Methods

    #region ClearBuffers

    public void ClearBuffers()
    {
      this.VerticesStorage = null;
    }

    #endregion // ClearBuffers

    #region Dispose

    public override void Dispose()
    {
      // Storage is released before the base dispose runs.
      ClearBuffers();
      base.Dispose();
    }

    #endregion // Dispose

    #region UpdateTransformation

    public override void UpdateTransformation(ISceneNodeView<V> sceneNodeView)
    {
      // A null global transformation means the node is untransformed, so the identity matrix is
      // used.
      if (sceneNodeView.SceneNode.GlobalTransformation != null)
        this.Transformation = 
          Helper.ToSharpDXMatrix<V>(sceneNodeView.SceneNode.GlobalTransformation);
      else
        this.Transformation = Matrix.Identity;

      //// Transformation change means lighting submesh view change
      foreach (var brushView in this.BrushViews)
        brushView.NeedsUpdateParametersBlock = true;
    }

    #endregion // UpdateTransformation

    #endregion // Methods
  }

  #endregion // Mesh<V> class
}
