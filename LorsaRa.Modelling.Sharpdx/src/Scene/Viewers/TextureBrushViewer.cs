/*
 * Draws filled surfaces whose fill is a TextureBrush, using the same texture-only effect file and
 * position-plus-texture-coordinate layout as ResourceBrushViewer. Update passes the brush's
 * existing texture to the TextureBrushEffect. SetData and UnsetData wrap each draw in alpha
 * blending. TextsMesh builds its material as a solid SurfaceMaterial with a TextureBrush fill, the
 * kind of material IsCompatible checks for.
 */
using System.Text;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.Channels;
using LorsaRa.Math.LinearAlgebra.Geometry.Parameters;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Materials;
using LorsaRa.Modelling.Sharpdx.Views;
using LorsaRa.Modelling.Materials;
using LorsaRa.Common;
using SharpDX.Direct3D9;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;

namespace LorsaRa.Modelling.Sharpdx.Scene.Viewers
{
  #region TextureBrushViewer class

  public class TextureBrushViewer<V> : BrushViewer<V>
    where V : struct, IVector<V, double>
  {
    #region Constructors

    public TextureBrushViewer()
    {
      EffectFileName = "Texture_NoLighting.fx";
    }

    #endregion // Constructors

    #region Properties

    public override VertexDeclaration VertexDeclaration
    {
      get { return _vertexDeclaration; }
    }

    public override int SortOrder
    {
      get { return 0x65; }
    }

    #endregion // Properties

    #region Methods

    public override bool IsCompatible(IGeometryView<V> geometryView)
    {
      // Accepts only when the base accepts, the material is a SurfaceMaterial in a filled mode,
      // and its Fill is a TextureBrush. Any other material type gives false.
      if (base.IsCompatible(geometryView))
      {
        var material = geometryView.Material as SurfaceMaterial<V>;
        if (material == null || !material.Mode.IsFilled())
          return false;
        return (material.Fill is TextureBrush);
      }
      return false;
    }

    #region Update

    public override bool Update(IGeometryView<V> view, IMaterial<V> material,
      Effect<V> brushView)
    {
      // Returns false and leaves the effect untouched when the brush is not a TextureBrush.
      var textureBrush = material.Brush<V>() as TextureBrush;
      if (textureBrush == null)
        return false;

      var meshBrushVew = brushView as TextureBrushEffect<V>;
      // The effect receives the brush's own Texture instance. Disposing it stays with whoever
      // created it, as TextsMesh does for its text texture.
      meshBrushVew.Texture = textureBrush.Texture;
      brushView.NeedsUpdateParametersBlock = true;
      return true;
    }

    public override void SetData(Effect effect, SceneViewer<V> sceneViewer)
    {
      base.SetData(effect, sceneViewer);
      Device device = sceneViewer.SharpDXControl.Device;
      // Result = source * sourceAlpha + destination * (1 - sourceAlpha). A texel with alpha 0.25
      // keeps 75% of what was drawn before.
      device.SetRenderState(RenderState.AlphaBlendEnable, true);
      device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
      device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
      device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
    }

    public override void UnsetData(Effect effect, SceneViewer<V> sceneViewer)
    {
      base.UnsetData(effect, sceneViewer);
      Device device = sceneViewer.SharpDXControl.Device;
      // Only blending is switched off. The operation and blend factors stay set on the device.
      device.SetRenderState(RenderState.AlphaBlendEnable, false);
    }

    #endregion // Update

    #endregion // Methods

    #region Overrides

    protected override Effect<V> CreateEffect(IGeometryView<V> view)
    {
      return new TextureBrushEffect<V>(this, view);
    }

    #endregion // Overrides

    #region Fields
    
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
  }

  #endregion // TextureBrushViewer class
}
