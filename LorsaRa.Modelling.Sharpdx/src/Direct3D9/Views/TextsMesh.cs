/*
 * Combines many text labels into one mesh whose material paints a single texture. Each TextItem
 * measures its text with the material's font and the given DPI, then derives an anchor and a size
 * ratio. The mesh renders the whole item list into one text texture through CreateTextTexture.
 * Replacing the items disposes the old texture, builds a new one (null for an empty or null list)
 * and swaps in a new surface material that carries it; the texture stays owned by this mesh until
 * Dispose.
 */
using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Materials;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

/// <summary>
/// Efficiently handles combined vertices instance representing by combined textured polygons.
/// </summary>
public partial class TextsMesh<V>
    : Mesh<V>
    where V : struct, IVector<V, double>
{
    public class TextItem
    {
        private string _value;
        private V _position;
        private Size2 _size;
        private TextMaterial<V> _material;
        private Vector2 _anchor;    // resolved to either of (0,0), (0 or .5, .5), (0,1), (.5,1), (1,1) (1,.5), (1,0), (.5,0)
        private Vector2 _sizeRatio;
        private double _pointSize;
        private double _dpi;

        public Vector2 TextureOffset; // Target offset in the combined (maximal) texture space.
        public Vector2 TexturePart; // Target proportional part of the combined (maximal) texture space.

        public TextItem(string value, V position, TextMaterial<V> material, double dpi)
        {
            ValidationHelper.ValidateNonNullArgument(material, nameof(material));

            _value = value;
            _position = position;
            _material = material;
            _anchor = GetAnchor();
            // Must run after the material is stored and before GetPointSize, which reads _size;
            // the dpi argument is used here, although _dpi is assigned only afterwards.
            _size = TextNode<V>.TextMeasurement.Measure(
                _value,
                _material.Family, _material.Size,
                _material.Weight, _material.Style,
                dpi,
                1);
            _pointSize = GetPointSize();
            _sizeRatio = new Vector2(_size.Width / _pointSize, _size.Height / _pointSize);
            _dpi = dpi;
        }

        /// <summary>
        /// Yields a side twice the larger of width and height. Example: size 30x8 starts at 30, is
        /// not raised by the height check (16), then is raised to 60 by the width check, so
        /// SizeRatio becomes (0.5, 0.133).
        /// </summary>
        private double GetPointSize()
        {
            var pointSize = _size.Width;
            if (_size.Width < _size.Height)
            {
                pointSize = _size.Height;
            }
            if (pointSize < _size.Height * 2)
            {
                pointSize = _size.Height * 2;
            }
            if (pointSize < _size.Width * 2)
            {
                pointSize = _size.Width * 2;
            }
            return (pointSize);
        }

        private Vector2 GetAnchor()
        {
            // A missing box, or any anchor not listed below, maps to the centre (0.5, 0.5); x runs
            // 0 at left to 1 at right, and y runs 0 at bottom to 1 at top.
            if (_material.Box == null)
            {
                return (new Vector2(0.5, 0.5));
            }
            switch (_material.Box.Anchor)
            {
                case RelativePositions.TopCenter:
                    return (new Vector2(0.5, 1));
                case RelativePositions.TopLeft:
                    return (new Vector2(0, 1));
                case RelativePositions.TopRight:
                    return (new Vector2(1, 1));
                case RelativePositions.MiddleLeft:
                    return (new Vector2(0, 0.5));
                case RelativePositions.MiddleRight:
                    return (new Vector2(1, 0.5));
                case RelativePositions.BottomCenter:
                    return (new Vector2(0.5, 0));
                case RelativePositions.BottomLeft:
                    return (new Vector2(0, 0));
                case RelativePositions.BottomRight:
                    return (new Vector2(1, 0));
                default:
                    return (new Vector2(0.5, 0.5));
            }
        }

        public TextMaterial<V> Material => _material;
        public V Position => _position;
        public double PointSize => _pointSize;
        public Vector2 Anchor => _anchor;
        public Vector2 SizeRatio => _sizeRatio;
        public string Value => _value;
        public Size2 Size => _size;
        public double DPI => _dpi;
    }

    private IList<TextItem> _textItems;
    private SharpDX.Direct3D9.Texture _texture;
    /// <summary>
    /// Passed unchanged to CreateTextTexture each time the texture is rebuilt.
    /// </summary>
    private double _ratio;

    public TextsMesh(
        IList<TextItem> textItems,
        ISceneNodeView<V> sceneNodeView,
        GeometryViewer<V> viewer,
        VertexDeclaration vertexDeclaration,
        double ratio)
        : base(null, sceneNodeView, viewer, vertexDeclaration)
    {
        _ratio = ratio;
        // Starts with a texture brush that has no texture, taking mesh parameters from the scene's
        // default material (null if they are not surface parameters); UpdateTextItems then
        // replaces this material.
        SetMaterial(new SurfaceMaterial<V>(SurfaceModes.Normal,
                                          new TextureBrush(null),
                                          (Scene.Materials.Helper.MeshParameters(sceneNodeView.SceneViewer.SceneViewMode.DefaultMaterial) 
                                          as ISurfaceMeshParameters<V>), null));
        UpdateTextItems(textItems);
    }

    public SharpDX.Direct3D9.Texture Texture => _texture;

    public void UpdateTextItems(IList<TextItem> items)
    {
        _textItems = items;
        UpdateTexture();
    }

    /// <summary>
    /// Renders the items into a new texture, which the material's texture brush then paints with.
    /// </summary>
    private void UpdateTexture()
    {
        // The previous texture is disposed before the new one is created, so any reference
        // obtained earlier through Texture must not be used after this call.
        _texture?.Dispose();
        _texture = _textItems == null || _textItems.Count == 0 ? null : Direct3D9.Helper.CreateTextTexture(_textItems, SceneNodeView.SceneViewer as Viewers.SceneViewer<V>, _ratio);
        var material = (SurfaceMaterial<V>)Material;
        // A new material is built rather than changing the brush in place, keeping the mode, mesh
        // parameters and wire of the current one.
        SetMaterial(new SurfaceMaterial<V>(material.Mode, new TextureBrush(_texture), material.MeshParameters, material.Wire));
    }

    public override void Dispose()
    {
        // Nulls the field so that a second Dispose, or a later UpdateTexture, does not dispose the
        // same texture again.
        if (_texture != null)
        {
            _texture.Dispose();
            _texture = null;
        }
        base.Dispose();
    }
}
