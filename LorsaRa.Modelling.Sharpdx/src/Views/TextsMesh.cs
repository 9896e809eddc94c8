/*
 * A mesh that draws a list of text items from one texture. CreateTextTexture renders the items
 * into a Direct3D texture, which is set on the TextureBrush of a solid SurfaceMaterial the mesh
 * builds for itself. TextItem measures its string at construction and derives its anchor, point
 * size and size ratio. The texture is rebuilt on UpdateTextItems, disposed on device loss or
 * reset, and recreated lazily in UpdateViews. Dispose releases it and unsubscribes from the host
 * control's device events.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.Parameters;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Materials;
using LorsaRa.Modelling.Sharpdx.Scene.Viewers;
using SharpDX.Direct3D9;
using System;
using System.Collections.Generic;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Views
{
  #region TextsMesh<V> class

  public class TextsMesh<V> : Mesh<V>
    where V : struct, IVector<V, double>
  {
    #region TextItem class

    public class TextItem
    {
      #region Fields

      public Vector2 TextureOffset;
      public Vector2 TexturePart;

      private string _value;
      private V _position;
      private Size2 _size;
      private TextMaterial<V> _material = null;
      private Vector2 _anchor;
      private Vector2 _sizeRatio; // Between size and Point-Size
      private double _pointSize;

      #endregion // Fields

      #region Constructors

      /// <summary>
      /// Order matters: the anchor needs the material, the point size needs the measured size, and
      /// the ratio needs both.
      /// </summary>
      public TextItem(string value, V position, TextMaterial<V> material,
        double dpi)
      {
        _value = value;
        _position = position;
        _material = material;
        _anchor = this.GetAnchor();
        // Measured once with the caller's DPI and never recomputed, since no member reassigns the
        // size.
        _size = TextNode<V>.TextMeasurement.Measure(_value, _material, dpi);
        _pointSize = this.GetPointSize();
        // For a 120 x 20 item the point size is 240, so the ratio is (0.5, 0.0833). A 0 x 0
        // measurement gives point size 0 and NaN ratios.
        _sizeRatio = new Vector2(_size.Width / _pointSize,
          _size.Height / _pointSize);
      }

      #endregion // Constructors

      #region Properties

      public TextMaterial<V> Material
      {
        get
        {
          return _material;
        }
      }

      public V Position
      {
        get
        {
          return _position;
        }
      }

      public double PointSize
      {
        get
        {
          return _pointSize;
        }
      }

      public Vector2 Anchor
      {
        get
        {
          return _anchor;
        }
      }

      public Vector2 SizeRatio
      {
        get
        {
          return _sizeRatio;
        }
      }

      #endregion // Properties

      #region Overrides

      public string Value
      {
        get
        {
          return _value;
        }
      }

      public Size2 Size
      {
        get
        {
          return _size;
        }
      }
      #endregion // Overrides

      #region Methods

      #region GetPointSize

      /// <summary>
      /// Yields twice the larger side: the first two steps pick the larger side, and the last two
      /// raise it to twice each side. For 120 x 20: 120, still 120 against 40, then 240 against
      /// 240.
      /// </summary>
      private double GetPointSize()
      {
        double ps = _size.Width;
        if (_size.Width < _size.Height)
          ps = _size.Height;
        if (ps < _size.Height * 2)
          ps = _size.Height * 2;
        if (ps < _size.Width * 2)
          ps = _size.Width * 2;
        return ps;
      }

      #endregion // GetPointSize

      #region GetAnchor

      private Vector2 GetAnchor()
      {
        // No box means centred. X1 is horizontal (0 west, 1 east) and X2 is vertical (0 south, 1
        // north).
        if (_material.Box == null)
          return new Vector2(0.5, 0.5);
        switch (_material.Box.Anchor)
        {
          case RelativePositions.North:
            return new Vector2(0.5, 1);
          case RelativePositions.NorthWest:
            return new Vector2(0, 1);
          case RelativePositions.NorthEast:
            return new Vector2(1, 1);
          case RelativePositions.West:
            return new Vector2(0, 0.5);
          case RelativePositions.East:
            return new Vector2(1, 0.5);
          case RelativePositions.South:
            return new Vector2(0.5, 0);
          case RelativePositions.SouthWest:
            return new Vector2(0, 0);
          case RelativePositions.SouthEast:
            return new Vector2(1, 0);
          default: // Default = Center
            return new Vector2(0.5, 0.5);
        }
      }

      #endregion // GetAnchor

      #endregion // Methods
    }

    #endregion // TextItem class

    #region Fields

    /// <summary>
    /// Set by UpdateTextItems and read by UpdateTexture to render the texture.
    /// </summary>
    private IList<TextItem> _textItems = null;
    private Texture _texture = null;

    #endregion // Fields

    #region Constructors

    public TextsMesh(IList<TextItem> textItems, ISceneNodeView<V> sceneNodeView,
      IGeometryViewer<Mesh<V>, V> viewer, ISceneViewer<V> sceneViewer,
      VertexDeclaration vertexDeclaration)
      : base(null, sceneNodeView, viewer, sceneViewer, vertexDeclaration)
    {
      // The host must be a SharpDXControl. Its event subscriptions keep this mesh reachable until
      // Dispose removes them.
      var control = this.SceneViewer.SceneViewerHost as SharpDXControl;
      control.DeviceLost += this.OnDeviceLost;
      control.DeviceReset += this.OnDeviceReset;

      // Material property is immutable.
      var brush = new TextureBrush();
      // Surface mesh parameters come from the viewer's default material for the current view mode.
      var meshParameters = this.SceneViewer.SceneViewMode.DefaultMaterial.
        MeshParameters<V>() as ISurfaceMeshParameters<V>;
      // The TextureBrush starts with no texture. UpdateTexture assigns it.
      this.Material = new SurfaceMaterial<V>(SurfaceModes.Solid, brush,
        meshParameters, null);

      // Must follow the Material assignment, because UpdateTexture writes into the material's fill
      // brush.
      this.UpdateTextItems(textItems);
    }

    #endregion // Constructors

    #region Overrides

    public override void UpdateViews()
    {
      base.UpdateViews();
      // Recreates the texture only when a device event has left it null.
      if (_texture == null)
        this.UpdateTexture();
    }

    #endregion // Overrides

    #region Methods

    #region UpdateTextItems

    public void UpdateTextItems(IList<TextItem> items)
    {
      _textItems = items;
      // The list is stored by reference, and the texture is rebuilt from it at once.
      this.UpdateTexture();
    }

    #endregion // Update

    #region Dispose

    public override void Dispose()
    {
      if (_texture != null)
      {
        _texture.Dispose();
        _texture = null;
      }

      // The same SharpDXControl cast as in the constructor, so the same handlers are removed.
      var sharpdxCtrl = this.SceneViewer.SceneViewerHost as SharpDXControl;
      sharpdxCtrl.DeviceLost -= this.OnDeviceLost;
      sharpdxCtrl.DeviceReset -= this.OnDeviceReset;
      base.Dispose();
    }

    #endregion // Dispose

    #region OnDeviceLost

    private void OnDeviceLost(object sender, EventArgs e)
    {
      //// DX issue.
      //// Map text renders incorrectly after device has been reset.
      //// Simple workaround is to recreate the texture as soon as
      //// possible.
      if (_texture != null)
      {
        _texture.Dispose();
        _texture = null;
      }
    }

    #endregion // OnDeviceLost

    #region OnDeviceReset

    private void OnDeviceReset(object sender, EventArgs e)
    {
      //// DX issue.
      //// Map text renders incorrectly after device has been reset.
      //// Simple workaround is to recreate the texture as soon as
      //// possible.
      if (_texture != null)
      {
        _texture.Dispose();
        _texture = null;
      }
    }

    #endregion // OnDeviceReset

    #region UpdateTexture

    private void UpdateTexture()
    {
      // The old texture is disposed before the new one is created. oldTexture only keeps its
      // reference for the comparison below.
      if (_texture != null)
        _texture.Dispose();

      var oldTexture = _texture;
      _texture = _textItems.CreateTextTexture(this.SceneViewer);
      // If the same instance comes back, the brush and its effects are left alone. Otherwise the
      // brush gets the new texture and the brush views are invalidated so they pick it up.
      if (_texture != oldTexture)
      {
        var material = this.Material as SurfaceMaterial<V>;
        (material.Fill as TextureBrush).Texture = _texture;
        this.InvalidateBrushViews();
      }
    }

    #endregion // UpdateTexture

    #endregion // Methods
  }

  #endregion // TextsMesh<V> class
}
