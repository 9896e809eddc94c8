/*
 * Draws geometry whose brush is a ResourceBrush by loading the file the brush's URI points to into
 * a Direct3D texture and handing it to a TextureBrushEffect. Loaded textures are cached per scene
 * viewer and resource name, so views in the same viewer that name the same file share one texture.
 * DisposeCache disposes and drops every texture cached for one viewer. GetTexture and DisposeCache
 * both lock the dictionary itself, so lookups, loads and removals never interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Materials;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
  #region ResourceBrushViewer<V> class

  public class ResourceBrushViewer<V> : BrushViewer<V>
    where V : struct, IVector<V, double>
  {
    #region Fields

    /// <summary>
    /// The key pairs viewer and path because a texture is created on one viewer's device, so the
    /// same file in two viewers gives two textures. Entries stay until DisposeCache runs for their
    /// viewer.
    /// </summary>
    private Dictionary<Tuple<ISceneViewer<V>, string>, Texture> _textureCache =
      new Dictionary<Tuple<ISceneViewer<V>, string>, Texture>();

    #endregion // Fields

    #region Constructors

    public ResourceBrushViewer()
    {
      EffectFileName = "Texture_NoLighting.fx";
    }

    #endregion // Constructors

    #region Overrides

    public override VertexDeclaration VertexDeclaration
    {
      get { return _vertexDeclaration; }
    }

    public override int SortOrder
    {
      get { return 0; }
    }

    /// <summary>
    /// Both must hold: the material's brush is a ResourceBrush, and the base viewer accepts the
    /// view.
    /// </summary>
    public override bool IsCompatible(LorsaRa.Modelling.Scene.Views.IGeometryView<V> geometryView)
    {
      return (geometryView.Material.Brush<V>() is ResourceBrush) &&
        base.IsCompatible(geometryView);
    }

    public override void DisposeCache(ISceneViewer<V> viewer)
    {
      base.DisposeCache(viewer);
      lock (_textureCache)
      {
        // The keys are copied first because removing from a Dictionary while enumerating its Keys
        // throws.
        var keys = _textureCache.Keys.ToArray();
        foreach (var key in keys)
        {
          // Plain reference comparison, so only entries created for this exact viewer instance are
          // released.
          if (key.Item1 == viewer)
          {
            var texture = _textureCache[key];
            texture.Dispose();
            _textureCache.Remove(key);
          }
        }
      }
    }

    public override bool Update(LorsaRa.Modelling.Scene.Views.IGeometryView<V> view,
      IMaterial<V> material, Effect<V> brushView)
    {
      // Preconditions: brushView is the TextureBrushEffect made by CreateEffect, the brush is a
      // ResourceBrush as IsCompatible requires, and the scene viewer is a SceneViewer<V>.
      // Otherwise a NullReferenceException follows.
      var textureEffectView = brushView as TextureBrushEffect<V>;
      ResourceBrush resourceBrush = material.Brush<V>() as ResourceBrush;
      textureEffectView.Texture = this.GetTexture(resourceBrush, view.SceneViewer,
        (view.SceneViewer as SceneViewer<V>).SharpDXControl.Device);
      // Marks the effect so its parameters are refreshed with the newly assigned texture.
      brushView.NeedsUpdateParametersBlock = true;
      return true;
    }

    protected override Effect<V> CreateEffect(IGeometryView<V> view)
    {
      return new TextureBrushEffect<V>(this, view);
    }
    #endregion // Overrides

    #region Fields

    /// <summary>
    /// Each vertex is a 3D position followed by a 2D texture coordinate, both read from the
    /// geometry's first channel.
    /// </summary>
    private static readonly VertexDeclaration _vertexDeclaration =
      new VertexDeclaration(new IVertexElement[]
      {
        new VertexElement<Vector3, SharpDX.Vector3>("Positions",
          ElementUsage.Position, ChannelBind.FirstChannel, Helper.GetBytes),
        new VertexElement<Vector2, SharpDX.Vector2>("TextureCoordinates",
          ElementUsage.TextureCoordinate, ChannelBind.FirstChannel,
          Helper.GetBytes)
      });
    #endregion // Fields

    #region Methods

    #region GetTexture

    private Texture GetTexture(ResourceBrush brush, ISceneViewer<V> sceneViewer,
      Device device)
    {
      // Only the local file path of the URI is used, so two URIs differing just in query or fragment
      // share one texture.
      Uri uri = brush.Uri.Value;
      // Absolute URIs give their LocalPath. Relative ones give their original text with
      // percent-escapes decoded, e.g. "a%20b.png" becomes "a b.png".
      string resourceName = uri.IsAbsoluteUri ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);
      var key = Tuple.Create(sceneViewer, resourceName);
      Texture result = null;
      // The same lock as in DisposeCache is taken here.
      lock (_textureCache)
      {
        // On a miss, the file is loaded inside the lock, so concurrent callers load one key only
        // once. If FromFile throws, no entry is stored.
        if (!_textureCache.TryGetValue(key, out result))
        {
          result = Texture.FromFile(device, resourceName);
          _textureCache[key] = result;
        }
      }
      return result;
    }

    #endregion // GetTexture
    #endregion // Methods
  }

  #endregion // ResourceBrushViewer<V> class
}
