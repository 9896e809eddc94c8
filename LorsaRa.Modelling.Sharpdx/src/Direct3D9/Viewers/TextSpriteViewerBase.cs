/*
 * Draws text as point sprites. A subclass turns a view into text items, and the base renders all
 * of them into one texture. It then writes one point per item carrying the position, pixel size,
 * size ratio, anchor and texture rectangle for the effect. MeshWithTexture owns that texture and
 * disposes the old one whenever it is replaced or the mesh is disposed. SetData turns on point
 * sprites and alpha blending for the pass, and UnsetData turns them off again.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using LorsaRa.Common;
using LorsaRa.Modelling.Scene.Views;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using Color = System.Windows.Media.Color;
using Device = SharpDX.Direct3D9.Device;
using Font = System.Windows.Media.FontFamily;
using VertexDeclaration = LorsaRa.Modelling.Scene.Viewers.VertexDeclaration;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

public abstract class TextSpriteViewerBase<V> : GeometryViewer<V> where V : struct, IVector<V, double>
{
    /// <summary>
    /// A vertex is 48 bytes: a 3-float position at byte 0, the point size at 12, then size ratio,
    /// anchor, texture offset and texture part as float pairs at 16, 24, 32 and 40.
    /// </summary>
    private static VertexDeclaration _vertexDeclaration =
        new VertexDeclaration(new IVertexElement[]
        {
            LorsaRa.Modelling.Sharpdx.Helper.PositionsElement,
            new VertexElement<float, float>("PointSizes", ElementUsage.PointSize, 0, LorsaRa.Modelling.Sharpdx.Helper.GetBytes),
            new VertexElement<Vector2, RawVector2>("SizeRatios", ElementUsage.TextureCoordinate, 0, LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats),
            new VertexElement<Vector2, RawVector2>("Anchors", ElementUsage.TextureCoordinate, 0, LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats),
            new VertexElement<Vector2, RawVector2>("Offsets", ElementUsage.TextureCoordinate, 0, LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats),
            new VertexElement<Vector2, RawVector2>("Sizes", ElementUsage.TextureCoordinate, 0, LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats)
        });



    public TextSpriteViewerBase(string effectPath, int sortOrder, bool useWithTransparency) : base(_vertexDeclaration, effectPath, sortOrder, useWithTransparency)
    {
        // FontRatio multiplies every sprite's pixel size, and 1 leaves the sizes unchanged.
        FontRatio = 1;
    }

    public double FontRatio { get; set; }

    public override bool OnMaterialPropertyChanged(PropertyChangedEventArgs e)
    {
        // Changes to the text, the size or the color return true, since each one alters the
        // rendered texture. Any other property is handed to the base viewer.
        var propName = e.SinglePropertyName();
        if (propName == nameof(NodeTextPropertyView<V>.Text)
            || propName == nameof(TextMaterial<V>.Size)
            || propName == nameof(TextMaterial<V>.Color)
            )
        {
            return true;
        }
        
        return base.OnMaterialPropertyChanged(e);
    }
    
    public override void SetData(Device device, Effect effect, SceneViewer<V> sceneViewer, int pass)
    {
        base.SetData(device, effect, sceneViewer, pass);
        // Point scaling is off so sprite size stays in pixels, and the maximum point size is
        // raised to the device limit so large text can reach its full size.
        device.SetRenderState(RenderState.PointSpriteEnable, true);
        device.SetRenderState(RenderState.PointScaleEnable, false);
        device.SetRenderState(RenderState.PointSizeMax, device.Capabilities.MaxPointSize);
        // This is standard alpha blending: source times alpha plus destination times one minus
        // alpha.
        device.SetRenderState(RenderState.SourceBlend, Blend.SourceAlpha);
        device.SetRenderState(RenderState.DestinationBlend, Blend.InverseSourceAlpha);
        device.SetRenderState(RenderState.AlphaBlendEnable, true);
        effect.SetValue(Direct3D9.Helper.ViewProjectionHandle, sceneViewer.SharpDXViewProjection);
    }
    
    public override void UnsetData(Device device, Effect effect, SceneViewer<V> sceneViewer)
    {
        base.UnsetData(device, effect, sceneViewer);
        // The blend operation is reset and alpha blending and point sprites are switched off, so
        // later viewers do not draw with sprite state.
        device.SetRenderState(RenderState.BlendOperation, BlendOperation.Add);
        device.SetRenderState(RenderState.AlphaBlendEnable, false);
        device.SetRenderState(RenderState.PointSpriteEnable, false);
    }
    
    public override bool Update(LorsaRa.Modelling.Sharpdx.Direct3D9.Views.Mesh<V> mesh)
    {
        if (mesh is MeshWithTexture meshWithTexture)
        {
            // Setting the texture to null disposes the current one through the setter before the
            // base update runs.
            meshWithTexture.Texture = null;
        }
        return base.Update(mesh);
    }

    protected override ICacheKey CreateCacheKey(ISceneNodeView<V> view, IGeometry geometry, IMeshParameters<V> meshParameters)
    {
        // No cache key is produced, so each sprite mesh keeps its own texture.
        return null;
    }

    protected abstract IList<TextsMesh<V>.TextItem> CreateTextItems(ISceneNodeView<V> view);

    protected override void GetGeometryAndMaterial(ISceneNodeView<V> view, out IGeometry geometry, out IMaterial<V> material, out IMeshParameters<V> meshParameters)
    {
        var textItems = CreateTextItems(view);
        // A null or empty item list sets all outputs to null.
        if (textItems.IsNullOrEmpty())
        {
            geometry = null;
            material = null;
            meshParameters = null;
            return;
        }
        
        var sceneViewer = view.SceneViewer as SceneViewer<V>;
        // All items of the view share one texture, built with the current FontRatio.
        Texture texture = Direct3D9.Helper.CreateTextTexture<V>(textItems, sceneViewer, FontRatio);
        geometry = new Geometry()
        {
            Data = textItems,
            Texture = texture
        };
        material = null;
        meshParameters = null;
    }


    /// <summary>
    /// One point sprite per text item: position, point size in pixels, size ratio, anchor and the item's part of the texture.
    /// </summary>
    protected override void GetGeometryData(IGeometry geometry, IMaterial<V> material, IMeshParameters<V> meshParameters, ISceneViewer<V> sceneViewer, out byte[] vertices, out int usedVerticesLength,
        out byte[] indices, out int usedIndicesLength, out int singleIndexSize, out PrimitiveType primitiveType)
    {
        // The cast expects the Geometry built by GetGeometryAndMaterial.
        var items = ((Geometry)geometry).Data;
        int stride = VertexDeclaration.Stride;
        usedVerticesLength = items.Count * stride;
        // The buffer is rented from the shared pool, so only usedVerticesLength bytes are
        // meaningful.
        vertices = System.Buffers.ArrayPool<byte>.Shared.Rent(usedVerticesLength);
        for (int i = 0, offset = 0; i < items.Count; i++, offset += stride)
        {
            var item = items[i];
            // A 3D position is written directly and a 2D one gets a zero third component. Any
            // other position type leaves bytes 0 to 11 unwritten.
            if (item.Position is Vector3 position3)
                LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats(position3, vertices, offset);
            else if (item.Position is Vector2 position2)
                LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloatsWithZeroX3(position2, vertices, offset);
            // The pixel size is point size × FontRatio × meter-to-pixel ratio. For example, 0.01 ×
            // 1 × 2000 gives 20 pixels.
            FastBitConverter.GetBytes((float)(item.PointSize * FontRatio * sceneViewer.MeterToPixelRatio), vertices, offset + 12);
            LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats(item.SizeRatio, vertices, offset + 16);
            LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats(item.Anchor, vertices, offset + 24);
            LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats(item.TextureOffset, vertices, offset + 32);
            LorsaRa.Modelling.Sharpdx.Helper.GetBytesAsFloats(item.TexturePart, vertices, offset + 40);
        }
        // No index buffer is used: each item is drawn as one point of the point list.
        indices = null;
        usedIndicesLength = 0;
        singleIndexSize = 0;
        primitiveType = PrimitiveType.PointList;
    }

    protected override void CreateMesh(ISceneNodeView<V> view, IGeometry geometry, IMaterial<V> material, ref Views.Mesh<V> mesh)
    {
        // The texture is null when the geometry is missing or is not this viewer's Geometry.
        var texture = (geometry as Geometry)?.Texture;
        if (mesh == null)
        {
            // A new mesh takes ownership of the texture. For an existing mesh, the setter disposes
            // the previous texture first.
            mesh = new MeshWithTexture(material, view, this, VertexDeclaration)
            {
                Texture = texture
            };
        }
        else
        {
            ((MeshWithTexture)mesh).Texture = texture;
        }
    }

    /// <summary>
    /// The mesh owns its texture and releases it on replacement and on disposal.
    /// </summary>
    public class MeshWithTexture : Views.Mesh<V>
    {
        private Texture _texture;

        public MeshWithTexture(IMaterial<V> material, ISceneNodeView<V> sceneNodeView, GeometryViewer<V> viewer, VertexDeclaration vertexDeclaration) : base(material, sceneNodeView, viewer, vertexDeclaration)
        {
        }

        public Texture Texture
        {
            get => _texture;
            set
            {
                // Assigning the same instance is ignored, so re-setting the current texture does
                // not dispose it while it is still in use.
                if (value == _texture)
                {
                    return;
                }

                // The old texture is disposed before the new one is stored, so assigning null
                // simply releases it.
                _texture?.Dispose();
                _texture = value;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Clearing the texture after the base disposal releases the texture's device resources
            // too.
            Texture = null;
        }
    }

    /// <summary>
    /// Carries the item list and the texture from GetGeometryAndMaterial to GetGeometryData and
    /// CreateMesh. Every IGeometry member throws NotSupportedException, so this type must never be
    /// named, compared, hashed or cloned.
    /// </summary>
    private class Geometry : IGeometry
    {
        public IList<TextsMesh<V>.TextItem> Data;

        public Texture Texture;
        
        public int Dimension => throw new NotSupportedException();

        public string Name => throw new NotSupportedException();

        public object Clone()
        {
            throw new NotSupportedException();
        }

        public bool Equals(IGeometry other, Math.Geometry.Tolerances tolerances)
        {
            throw new NotSupportedException();
        }

        public bool Equals(IGeometry other)
        {
            throw new NotSupportedException();
        }

        public void FillGeometryHashCode(GeometryValueHash hash)
        {
            throw new NotSupportedException();
        }

        public void InvalidateCachedValues()
        {
            throw new NotSupportedException();
        }
    }
    
    public override void UpdateParametersBlock(LorsaRa.Modelling.Sharpdx.Direct3D9.Views.Mesh<V> mesh, Effect effect)
    {
        // Each mesh binds its own texture and world transform before it is drawn.
        var texture = (mesh as MeshWithTexture).Texture;
        effect.SetTexture(Direct3D9.Helper.TextureHandle, texture);
        effect.SetValue(Direct3D9.Helper.WorldHandle, GetTransformation(mesh));
    }
}
