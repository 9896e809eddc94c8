/*
 * Decides which scene nodes get a text mesh view, creates those views with fixed tessellation and
 * font settings, and holds a geometry cache keyed by TextMeshData. GetCachedGeometry looks up
 * geometry for a given text description, and CacheGeometry stores it. Once the cache holds more
 * than 5000 entries it is emptied completely.
 */
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Direct3D9.Views;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Views;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Viewers;

public class TextMeshNodeViewer<V> : SceneNodeViewer<V> where V : struct, IVector<V, double>
{
    /// <summary>
    /// Lookups depend on TextMeshData's Equals and GetHashCode, so two equal descriptions share one
    /// cached mesh.
    /// </summary>
    private Dictionary<TextMeshData, IMesh<V>> _cache = new Dictionary<TextMeshData, IMesh<V>>();

    public TextMeshNodeViewer(double interpolationTolerance, bool createOutlineMesh, string fallbackFontFamily = "Calibri", double fontSizeRatio = 1.0)
    {
        InterpolationTolerance = interpolationTolerance;
        CreateOutlineMesh = createOutlineMesh;
        FallbackFontFamily = fallbackFontFamily;
        FontSizeRatio = fontSizeRatio;
    }

    public bool CreateOutlineMesh { get; private set; }

    public double InterpolationTolerance { get; private set; }

    public string FallbackFontFamily { get; private set; }

    public double FontSizeRatio { get; private set; }

    public override bool IsCompatible(ISceneNode<V> sceneNode)
    {
        if (!base.IsCompatible(sceneNode))
        {
            return false;
        }

        // Only text nodes whose material exists and has a Box are accepted. Nodes rejected by the
        // base check never reach this test.
        return sceneNode is TextNode<V> textNode && textNode.Material != null && textNode.Material.Box is not null;
    }

    public override ISceneNodeView<V> CreateView(ISceneNode<V> node, ISceneViewer<V> sceneViewer)
    {
        if (node is not TextNode<V> textNode)
        {
            return null;
        }

        // Every view gets the same tolerance, outline flag, fallback font and size ratio that were
        // given to the constructor.
        return new TextMeshNodeView<V>(node, this, sceneViewer, InterpolationTolerance, CreateOutlineMesh, FallbackFontFamily, FontSizeRatio);
    }

    public IMesh<V> GetCachedGeometry(TextMeshData data)
    {
        // On a miss, TryGetValue leaves geometry at its default, so the method returns null.
        _cache.TryGetValue(data, out var geometry);
        return geometry;
    }

    public void CacheGeometry(TextMeshData data, IMesh<V> geometry)
    {
        // The check runs before each store, so the cache never holds more than 5001 entries. For
        // example, storing into a full cache of 5001 entries clears it and leaves 1 entry. The
        // cache is cleared even when the key is already present.
        if (_cache.Count > 5000)
        {
            _cache.Clear();
        }
        _cache[data] = geometry;
    }
}
