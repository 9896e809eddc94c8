/*
 * Turns a text scene node into 2D mesh geometry. CreateTextMeshData gathers the node's text, its
 * actual material and this view's settings into a TextMeshData, and the static CreateTextGeometry
 * converts that data into either an outline polyline mesh or a triangle mesh, offset and scaled by
 * the anchor and the text's final scale. The actual material is cached and computed lazily: a
 * Material change on the node clears the cache, while highlight or selection changes recompute it
 * at once and invalidate geometry views. Value or Material changes enqueue a view update with the
 * scene viewer.
 */
using System.Collections.Generic;
using System.Windows;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Scene.Views;
using LorsaRa.Modelling.WPF;
using Helper = LorsaRa.Modelling.WPF.Helper;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

/// <summary>
/// Represents generic <see cref="SceneNodeView"/> representing a text mesh, defined by <see cref="IGeometry"/>
/// as a <see cref="IMesh"/>, in the text geometry.
/// <see cref="TextNode"/>.
/// </summary>
public class TextMeshNodeView<V>
    : SceneNodeViewBase<V>
    where V : struct, IVector<V, double>
{
    public TextMeshNodeView(
        ISceneNode<V> sceneNode,
        ISceneNodeViewer<V> sceneNodeViewer,
        ISceneViewer<V> sceneViewer,
        double interpolationTolerance,
        bool createOutlineMesh,
        string fallbackFontFamily,
        double fontSizeRatio)
        : base(sceneNode, sceneNodeViewer, sceneViewer)
    {
        CreateOutlineMesh = createOutlineMesh;
        InterpolationTolerance = interpolationTolerance;
        FallbackFontFamily = fallbackFontFamily;
        FontSizeRatio = fontSizeRatio;
    }

    /// <summary>
    /// Text font family to be used instead of the that of the material when missing.
    /// </summary>
    public string FallbackFontFamily
    {
        get;
    }

    /// <summary>
    /// Carried into TextMeshData and then used by ConvertGeometry when glyph outlines are flattened
    /// into points.
    /// </summary>
    public double InterpolationTolerance
    {
        get;
    }

    /// <summary>
    /// When true, CreateTextGeometry returns a polyline outline instead of a triangle mesh.
    /// </summary>
    public bool CreateOutlineMesh
    {
        get;
    }

    /// <summary>
    /// Ratio by which the font size of the text shall be multiplied to get substantial texture representation.
    /// </summary>
    public double FontSizeRatio
    {
        get;
    }
    
    private TextMaterial<V> _actualMaterial;

    /// <summary>
    /// Material actually applied when reflecting view graphically.
    /// </summary>
    public TextMaterial<V> ActualMaterial
    {
        get
        {
            // Computed on the first read from the node's material and cached. Filling the cache
            // here does not invalidate geometry views, unlike SetActualMaterial.
            if (_actualMaterial == null)
            {
                _actualMaterial = Scene.Materials.Helper.GetActualMaterial<V>(this,
                                                              GetMaterial(SceneNode, true));
            }
            return (_actualMaterial);
        }
        private set
        {
            // Goes through SetActualMaterial with update set to true, so a material that differs
            // by reference invalidates geometry views.
            SetActualMaterial(
                              value,
                              true);
        }
    }

    /// <summary>
    /// Creates text representation terms from the text value and the current material.
    /// </summary>
    public virtual TextMeshData CreateTextMeshData()
    {
        // A node that is not a TextNode, or one whose text is null or empty, yields null, so no
        // mesh data is built.
        var textNode = SceneNode as TextNode<V>;
        var text = textNode?.Value;
        if (string.IsNullOrEmpty(text))
        {
            return (null);
        }
        var actualMaterial = ActualMaterial;

        // Returns null when neither the material's font family nor the fallback family can be
        // resolved.
        return TextMeshData.CreateTextMeshData<V>(
                                                  text,
                                                  actualMaterial,
                                                  textNode.SizeWithContentBox,
                                                  InterpolationTolerance,
                                                  CreateOutlineMesh,
                                                  FallbackFontFamily,
                                                  FontSizeRatio);
    }

    /// <summary>
    /// Creates text mesh terms from <see cref="TextMeshData"/> returned by <see cref="CreateTextMeshData"/>.
    /// </summary>
    /// <param name="inputData">Text mesh creation terms.</param>
    public static IMesh<Vector2> CreateTextGeometry(TextMeshData inputData)
    {
        var fontFamily = inputData.FontFamily;
        var value = inputData.Value;
        var fontSize = inputData.FontSize;
        var fontWeight = inputData.FontWeight;
        var fontStyle = inputData.FontStyle;
        var textAlignment = inputData.TextAlignment;
        var size = inputData.BoxSize;
        var width = size.Width;
        size = inputData.BoxSize;
        var height = size.Height;
        // Besides the geometry, CreateText outputs finalScale, which is applied below to both the
        // offset and the points; a null geometry ends with null.
        var geometry = WPF.Helper.CreateText(
                                         fontFamily,
                                         value,
                                         fontSize,
                                         fontWeight,
                                         fontStyle,
                                         textAlignment,
                                         out double finalScale,
                                         width,
                                         height);
        if (geometry == null)
        {
            return (null);
        }

        var points = new List<Vector2>();
        var indices = new List<Indices>();

        // Flattens the glyph geometry into one shared point list plus index lists, with accuracy
        // set by the interpolation tolerance.
        WPF.Helper.ConvertGeometry(
            geometry, 
            points,
            indices,
            inputData.InterpolationTolerance);

        // The anchor offset is computed from half of the size that includes the content box, then
        // multiplied by finalScale; for example an offset of (10, -5) with finalScale 0.5 becomes
        // (5, -2.5).
        var boxSize2 = inputData.SizeWithContentBox / 2;
        var xyOffset = Modelling.Materials.Helper.GetTextGeometryOffset(
                 inputData.Anchor,
                 WPF.Helper.Convert(inputData.TextAlignment),
                 boxSize2);
        xyOffset = xyOffset * finalScale;

        // Builds a translation by the scaled offset, then scales it by finalScale with xyOffset as
        // the second argument; this one matrix transforms the outline points or the triangle
        // points in place.
        var matrix = MatrixD2.Translation(xyOffset);
        matrix.Scale(new Vector2(finalScale), xyOffset);

        if (inputData.Outline)
        {
            var polylineMesh = WPF.Helper.CreatePolylineMesh(points, indices);

            matrix.TransformPoints(polylineMesh.Points);

            return (polylineMesh);
        }
        else
        {
            WPF.Helper.CreateTriangleMesh(
                points,
                indices,
                out var tPointsElements,
                out var tIndices);

            // Triangulation may produce no output; in that case null is returned rather than an
            // empty mesh.
            if (tPointsElements != null && tIndices != null)
            {
                matrix.TransformPoints(tPointsElements);

                return (new TriangleMesh(tPointsElements, tIndices));
            }
            else
            {
                return (null);
            }
        }
    }

    protected override bool DoOnSceneNodePropertyChanged(
        object sender,
        System.ComponentModel.PropertyChangedEventArgs e,
        string singlePropertyName)
    {
        // The base class gets the first chance to handle the change; only properties it does not
        // handle reach the text and material checks.
        if (base.DoOnSceneNodePropertyChanged(sender, e, singlePropertyName))
        {
            return true;
        }

        if (singlePropertyName == nameof(TextNode<V>.Value))
        {
            SceneViewer.EnqueViewUpdate(this);
            return true;
        }
        else if (singlePropertyName == nameof(TextNode<V>.Material))
        {
            // Clearing the cache makes the next ActualMaterial read recompute from the new
            // material; this path enqueues a view update instead of calling
            // InvalidateGeometryViews.
            _actualMaterial = null;
            SceneViewer.EnqueViewUpdate(this);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gets node material to use when creating the node view.
    /// Such a material becomes <see cref="ActualMaterial"/>.
    /// </summary>
    protected virtual TextMaterial<V> GetMaterial(
        ISceneNode<V> sceneNode,
        bool canCreate)
    {
        // Returns null for nodes that are not text nodes; canCreate is not used here, but
        // overrides receive it.
        var nodeMaterial = (sceneNode as TextNode<V>)?.Material;
        return (nodeMaterial);
    }

    protected override void OnIsHighlightedChanged()
    {
        base.OnIsHighlightedChanged();

        // Recomputes the material immediately and, if the result differs by reference, invalidates
        // geometry views.
        UpdateActualMaterial(true);
    }

    protected override void OnIsSelectedChanged()
    {
        base.OnIsSelectedChanged();

        UpdateActualMaterial(true);
    }

    protected void SetActualMaterial(
        TextMaterial<V> value,
        bool update)
    {
        // Reference comparison, so a distinct material object with equal settings still counts as
        // a change.
        if (value == _actualMaterial)
        {
            return;
        }
        _actualMaterial = value;
        if (update)
        {
            InvalidateGeometryViews(false);
        }
    }

    private void UpdateActualMaterial(bool update)
    {
        SetActualMaterial(
                          Scene.Materials.Helper.GetActualMaterial<V>(this,
                                                      GetMaterial(SceneNode, true)),
                          update);
    }
}
