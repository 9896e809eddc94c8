/*
 * Builds the renderable mesh for text-property views. Each text item becomes a textured rectangle,
 * written as two triangles into a new Direct3D vertex buffer and placed by the item's measured
 * size, its anchor and its box padding. CreateTextItems turns the view's current text into at most
 * one item. Create returns null when there is no text. Update returns false and leaves an existing
 * mesh untouched.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.Parameters;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Math.LinearAlgebra.Geometry;
using SharpDX.Direct3D9;
using System.Drawing;
using System.Drawing.Text;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
  #region TextViewer<V> class

  public class TextViewer<V> : GeometryViewer<V>
    where V : struct, IVector<V, double>
  {
    #region Constructors

    /// <summary>
    /// Vertex layout is a position converted from V to a SharpDX Vector3, then a texture
    /// coordinate. Create writes each vertex in this same order.
    /// </summary>
    public TextViewer()
      : base(new IVertexElement[]
      {
        new VertexElement<V, SharpDX.Vector3>("Positions",
          ElementUsage.Position, ChannelBind.FirstChannel, Helper.GetBytesFromVector<V>),
        new VertexElement<Vector2, SharpDX.Vector2>("TextureCoordinates",
          ElementUsage.TextureCoordinate, ChannelBind.FirstChannel,
          Helper.GetBytes)
      })
    {
    }

    #endregion // Constructors

    #region Methods

    #region IsCompatible

    /// <summary>
    /// Subclasses such as TextNodeView also pass.
    /// </summary>
    public override bool IsCompatible(ISceneNodeView<V> item)
    {
      return (item is NodeTextPropertyView<V>);
    }

    #endregion // IsCompatible

    #region Create

    public override Mesh<V> Create(ISceneNodeView<V> view)
    {
      var items = this.CreateTextItems(view);
      if (items.IsNullOrEmpty())
        return null;

      var result = new TextsMesh<V>(items, view, this, view.SceneViewer,
        this.VertexDeclaration);
      // Six vertices per item, because the rectangle's two triangles are listed separately with
      // shared corners repeated. One item gives 6 vertices and 2 primitives.
      int verticesCount = items.Count * 6;
      int primitiveCount = items.Count * 2;
      int stride = result.VertexDeclaration.Stride;
      var dxVertexDeclaration = result.VertexDeclaration.ToSharpDXVertexDeclaration(
        ((SceneViewer<V>)result.SceneViewer).SharpDXControl.Device);

      result.ClearBuffers();
      var vertexBuffer = Helper.CreateVertexBuffer(
        ((SceneViewer<V>)result.SceneViewer).SharpDXControl,
        verticesCount, result.VertexDeclaration.Stride);

      result.VerticesStorage = new Sharpdx.Scene.VerticesStorage(vertexBuffer,
        null, result.VertexDeclaration.Stride, verticesCount, primitiveCount,
        PrimitiveType.TriangleList, dxVertexDeclaration);
      // Lock(0, 0) maps the whole buffer. The loop must write exactly verticesCount vertices, each
      // a Vector3 and then a Vector2, before Unlock.
      var dataStream = result.VerticesStorage.VertexBuffer.Lock(0, 0, LockFlags.None);

      foreach (var item in items)
      {
        // Box padding widens the offset on both sides, so the anchored edge keeps a gap of that
        // size.
        var extraMargin = 0.0;
        if (item.Material != null && item.Material.Box != null)
          extraMargin = item.Material.Box.Padding;

        var position = item.Position.ToSharpDXVector3();
        var halfWidth = Convert.ToSingle(item.Size.Width / 2);
        var halfHeight = Convert.ToSingle(item.Size.Height / 2);
        // The offset moves the rectangle's centre from the anchor point. For anchor X1 = 0, width
        // 100 and padding 5, xDelta = -(0 - 0.5) * 110 = 55. A centred anchor (0.5, 0.5) gives no
        // shift.
        var xDelta = Convert.ToSingle(-(item.Anchor.X1 - 0.5) *
          (item.Size.Width + 2 * extraMargin));
        var yDelta = Convert.ToSingle((item.Anchor.X2 - 0.5) *
          (item.Size.Height + 2 * extraMargin));
        var offset = new SharpDX.Vector3(xDelta, yDelta, 0);
        // Corners with +y up: v0 is top-left, v1 top-right, v2 bottom-right and v3 bottom-left.
        var v0 = position + offset + new SharpDX.Vector3(-halfWidth, halfHeight, 0);
        var v1 = position + offset + new SharpDX.Vector3(halfWidth, halfHeight, 0);
        var v2 = position + offset + new SharpDX.Vector3(halfWidth, -halfHeight, 0);
        var v3 = position + offset + new SharpDX.Vector3(-halfWidth, -halfHeight, 0);

        // Triangles (v2, v1, v0) and (v3, v2, v0). Texture v runs from 0 at the top edge to 1 at
        // the bottom, and this corner order sets the winding of both triangles.
        dataStream.Write(v2);
        dataStream.Write(new SharpDX.Vector2(1, 1));
        dataStream.Write(v1);
        dataStream.Write(new SharpDX.Vector2(1, 0));
        dataStream.Write(v0);
        dataStream.Write(new SharpDX.Vector2(0, 0));

        dataStream.Write(v3);
        dataStream.Write(new SharpDX.Vector2(0, 1));
        dataStream.Write(v2);
        dataStream.Write(new SharpDX.Vector2(1, 1));
        dataStream.Write(v0);
        dataStream.Write(new SharpDX.Vector2(0, 0));
      }
      result.VerticesStorage.VertexBuffer.Unlock();

      return result;
    }

    #endregion // Create

    #region Update

    /// <summary>
    /// Always false, and the mesh is not changed.
    /// </summary>
    public override bool Update(Mesh<V> geometryView, ISceneNodeView<V> nodeView)
    {
      return false;
    }

    protected IList<TextsMesh<V>.TextItem> CreateTextItems(ISceneNodeView<V> view)
    {
      // The cast is unchecked, so view must be a NodeTextPropertyView, as IsCompatible requires.
      NodeTextPropertyView<V> propertyView = view as NodeTextPropertyView<V>;
      if (!string.IsNullOrEmpty(propertyView.Text))
      {
        // The host must be a SharpDXControl. Its DPI is passed to text measurement.
        var viewer = view.SceneViewer.SceneViewerHost as SharpDXControl;
        // The single item sits at the zero vector of V. Where it appears comes from the mesh's
        // Transformation, not from the vertex positions.
        TextsMesh<V>.TextItem[] results = new TextsMesh<V>.TextItem[]
        { 
          new TextsMesh<V>.TextItem(propertyView.Text, new V(), 
            propertyView.ActualMaterial, viewer.DPI)
        };
        return results;
      }
      // Null or empty text yields null, which makes Create return null.
      return null;
    }

    #endregion // Update

    #endregion // Methods
  }

  #endregion // TextViewer<V> class
}
