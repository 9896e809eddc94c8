using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.WPF;
using Helper = LorsaRa.Modelling.WPF.Helper;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9.Views;

/// <summary>
/// Collects data for creating a text mesh for the specified text and material.
/// </summary>
[DebuggerDisplay("{Value}: {FontSize}/{FontFamily}")]
public class TextMeshData
    : IEquatable<TextMeshData>
{
    /// <summary>
    /// Measures the text together with its content box.
    /// </summary>
    /// <param name="value">Text.</param>
    /// <param name="material">Material defining text parameters.</param>
    /// <param name="sizeWithContentBox">Combined size of the text and its content box (padding, margin components).</param>
    public static void GetData(
        string value,
        TextMaterial<Vector3> material,
        double fontSize,
        out Size2 sizeWithContentBox)
    {
        // Measured at dpi 0 and scale 1, so the result is in font units rather than device pixels,
        // unlike the per-item measurement in TextsMesh.
        var textSize = TextNode<Vector3>.TextMeasurement.Measure(
                value,
                material.Family, fontSize,
                material.Weight, material.Style,
                0,
                1);

        sizeWithContentBox = textSize;

        var contentBox = material.Box;
        // Padding is added only when positive; zero or negative padding leaves the measured text
        // size unchanged.
        if (contentBox.Padding > 0)
        {
            // Padding is added equally to width and height, e.g. a 40x12 text with padding 2 gives
            // 42x14.
            sizeWithContentBox = sizeWithContentBox +
                                 new Vector2(contentBox.Padding
                                 );
        }
    }

    /// <summary>
    /// Practically creates content of new <see cref="TextMeshData"/> instance.
    /// </summary>
    /// <param name="value">Text.</param>
    /// <param name="material">Material defining text parameters.</param>
    /// <param name="sizeWithContentBox">Combined size of the text and its content box (padding, margin components).</param>
    /// <param name="interpolationTolerance">Curve interpolation accuracy.</param>
    /// <param name="createOutline">Specifies whether outline mesh shall be created, instead of triangle mesh.</param>
    /// <param name="fontSizeRatio">Ratio by which the font size of the text shall be multiplied to get substantial texture representation.</param>
    public static TextMeshData CreateTextMeshData<V>(
            string value,
            TextMaterial<V> material,
            Size2 sizeWithContentBox,
            double interpolationTolerance,
            bool createOutline,
            string fallbackFontFamily,
            double fontSizeRatio)
        where V : struct, IVector<V, double>
    {
        // The material family is tried first, then the fallback; if neither resolves, null is
        // returned and callers must treat that as "no mesh".
        var fontFamily = WPF.Helper.GetFontFamily(material.Family);
        if (fontFamily == null)
        {
            fontFamily = WPF.Helper.GetFontFamily(fallbackFontFamily);
            if (fontFamily == null)
            {
                return null;
            }
        }

        // Only the font size is multiplied by the ratio; box size and size with content box are
        // passed unscaled.
        return new TextMeshData(
                value,
                material.Size * fontSizeRatio,
                material.Box.Size,
                material.Box.Anchor,
                sizeWithContentBox,
                fontFamily,
                WPF.Helper.Convert(material.Weight),
                WPF.Helper.Convert(material.Style),
                WPF.Helper.Convert(material.Box.HorizontalAlignment),
                interpolationTolerance,
                createOutline);
    }

    /// <summary>
    /// Practically creates new <see cref="TextMeshData"/> instance.
    /// </summary>
    /// <param name="value">Text.</param>
    /// <param name="sizeWithContentBox">Combined size of the text and its content box (padding, margin components).</param>
    /// <param name="interpolationTolerance">Curve interpolation accuracy.</param>
    /// <param name="outline">Specifies whether outline mesh shall be created, instead of triangle mesh.</param>
    public TextMeshData(
        string value,
        double fontSize,
        Size2 boxSize,
        RelativePositions anchor,
        Size2 sizeWithContentBox,
        FontFamily fontFamily,
        FontWeight fontWeight,
        FontStyle fontStyle,
        TextAlignment textAlignment,
        double interpolationTolerance,
        bool outline)
    {
        Value = value;
        FontSize = fontSize;
        BoxSize = boxSize;
        Anchor = anchor;
        SizeWithContentBox = sizeWithContentBox;
        FontFamily = fontFamily;
        FontWeight = fontWeight;
        FontStyle = fontStyle;
        TextAlignment = textAlignment;
        InterpolationTolerance = interpolationTolerance;
        Outline = outline;
    }

    public string Value
    {
        get;
        set;
    }

    public double FontSize
    {
        get;
        set;
    }

    public Size2 BoxSize
    {
        get;
        set;
    }

    public Size2 SizeWithContentBox
    {
        get;
        set;
    }

    public RelativePositions Anchor
    {
        get;
        set;
    }

    public FontFamily FontFamily
    {
        get;
        set;
    }

    public FontWeight FontWeight
    {
        get;
        set;
    }

    public FontStyle FontStyle
    {
        get;
        set;
    }

    public TextAlignment TextAlignment
    {
        get;
        set;
    }

    public double InterpolationTolerance
    {
        get;
        set;
    }

    public bool Outline
    {
        get;
        set;
    }

    #region IEquatable<TextMeshData> Members

    public override int GetHashCode()
    {
        // Only the text feeds the hash, so equal instances always hash alike, while texts that
        // differ only in font or material share a bucket.
        return (Value.GetHashCode());
    }

    /// <summary>
    /// Every settable property takes part, including Outline, so an outline mesh and a triangle
    /// mesh for the same text are never equal.
    /// </summary>
    public bool Equals(TextMeshData other)
    {
        // Other is dereferenced without a null check, so callers must not pass null.
        if (Value != other.Value)
        {
            return (false);
        }
        if (FontSize != other.FontSize)
        {
            return (false);
        }
        if (BoxSize != other.BoxSize)
        {
            return (false);
        }
        if (SizeWithContentBox != other.SizeWithContentBox)
        {
            return (false);
        }
        if (Anchor != other.Anchor)
        {
            return (false);
        }
        if (FontFamily != other.FontFamily)
        {
            return (false);
        }
        if (FontWeight != other.FontWeight)
        {
            return (false);
        }
        if (FontStyle != other.FontStyle)
        {
            return (false);
        }
        if (TextAlignment != other.TextAlignment)
        {
            return (false);
        }
        if (InterpolationTolerance != other.InterpolationTolerance)
        {
            return (false);
        }
        if (Outline != other.Outline)
        {
            return (false);
        }
        return (true);
    }

    #endregion
}

/// <summary>
/// Provides equality comparison of <see cref="TextMeshData"/> instances.
/// </summary>
public class TextMeshDataComparer
    : IEqualityComparer<TextMeshData>
{
    #region IEqualityComparer<TextMeshData> Members

    /// <summary>
    /// Unlike TextMeshData.Equals, this comparison leaves out TextAlignment and Outline, so items
    /// differing only in those count as equal here.
    /// </summary>
    public bool Equals(TextMeshData x, TextMeshData y)
    {
        if (x.Value != y.Value ||
            x.FontSize != y.FontSize ||
            x.BoxSize != y.BoxSize ||
            x.SizeWithContentBox != y.SizeWithContentBox ||
            x.Anchor != y.Anchor ||
            x.FontFamily != y.FontFamily ||
            x.FontWeight != y.FontWeight ||
            x.FontStyle != y.FontStyle ||
            x.InterpolationTolerance != y.InterpolationTolerance)
        {
            return (false);
        }
        return (true);
    }

    public int GetHashCode(TextMeshData obj)
    {
        // The hash matches the text-only part of Equals, keeping equal items in the same bucket.
        return (obj.Value.GetHashCode());
    }

    #endregion
}
