/*
 * Describes the look of text: font family, size, stretch, style, weight, decoration, outline,
 * colour and a content box for size, anchor, alignment, padding and background. Values are fixed
 * at construction, and the CloneWithChange overloads produce altered copies. The static
 * constructor registers nine descriptors, Anchor being a sub-property reaching into Box. Serialize
 * and the nested Activator pair up by name. When loading, the Activator falls back to a colour
 * taken from a stored "Fill" surface material, or black, and to a default box.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using System;
using System.Collections.Generic;
using Helper = LorsaRa.Common.PropertyDefinitions.Helper;

namespace LorsaRa.Modelling.Scene.Materials
{
  public class TextMaterial<V> : IMaterial<V>, ICloneable
    where V : struct, IVector<V, Double>
  {
    public static readonly IProperty FamilyProperty;
    public static readonly IProperty SizeProperty;
    public static readonly IProperty StretchProperty;
    public static readonly IProperty StyleProperty;
    public static readonly IProperty WeightProperty;
    public static readonly IProperty DecorationProperty;
    public static readonly IProperty ColorProperty;
    public static readonly IProperty BoxProperty;
    public static readonly IProperty AnchorProperty;

    private string _family;
    private Double _size;
    private FontStretches _stretch;
    private FontStyles _style;
    private FontWeights _weight;
    private TextDecorations _decoration;
    private CurveMaterial<V> _outline;
    private IColor _color;
    private ContentBox<V> _box;

    #region Constructors
    /// <summary>
    /// Family must be non-null, size strictly greater than zero (so 0 is rejected), and box
    /// non-null. Colour and outline are not checked and may be null.
    /// </summary>
    public TextMaterial(String family, Double size, FontStretches stretch, FontStyles style, FontWeights weight, TextDecorations decoration, CurveMaterial<V> outline, IColor color, ContentBox<V> box)
    {
      ValidationHelper.ValidateNonNullArgument(family, "family");
      ValidationHelper.ValidateArgument(size, 0, ComparisonOperators.Greater, "size");
      ValidationHelper.ValidateNonNullArgument(box, "box");

      _box = box;
      _family = family;
      _size = size;
      _stretch = stretch;
      _style = style;
      _weight = weight;
      _color = color;
      _decoration = decoration;
      _outline = outline;
    }

    /// <summary>
    /// Defaults: normal stretch, style and weight, no decoration, no outline, black, and a new
    /// default ContentBox.
    /// </summary>
    public TextMaterial(String family, Double size)
      : this(family, size, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal, TextDecorations.None, null, Colors.Black, new ContentBox<V>())
    {}

    public TextMaterial(String family, Double size, IColor color)
      : this(family, size, FontStretches.Normal, FontStyles.Normal, FontWeights.Normal, TextDecorations.None, null, color, new ContentBox<V>())
    {}

    /// <summary>
    /// The Activator uses this constructor, so a loaded instance briefly holds "Arial" at size 24
    /// before FillProperties overwrites its fields.
    /// </summary>
    public TextMaterial()
      : this("Arial", 24)
    {}
    #endregion

    #region Properties
    public String Family
    {
      get { return _family; }
    }

    public Double Size
    {
      get { return _size; }
    }

    public FontStretches Stretch
    {
      get { return _stretch; }
    }

    public FontStyles Style
    {
      get { return _style; }
    }

    public FontWeights Weight
    {
      get { return _weight; }
    }

    public TextDecorations Decoration
    {
      get { return _decoration; }
    }

    public CurveMaterial<V> Outline
    {
      get { return _outline; }
      protected set { _outline = value; }
    }

    public IColor Color
    {
      get { return _color; }
    }

    public ContentBox<V> Box
    {
      get { return _box; }
    }
    #endregion

    /// <summary>
    /// Runs once per closed type V. Size, Color and Family get display names from resources. The
    /// other descriptors get explicit read-only metadata flags. Anchor is built by wrapping
    /// ContentBox's Anchor property as a sub-property of BoxProperty, so it addresses the anchor
    /// inside this material's box.
    /// </summary>
    static TextMaterial()
    {
      SizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Size", true, true, new ResourceValue<String>("Size"));
      ColorProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Color", true, true, new ResourceValue<String>("Color"));

      FamilyProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Family", true, true, new ResourceValue<String>("Property_TextBase_FontFamily_DisplayName"));
      StretchProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Stretch", true, false);
      Metadata.IsReadOnly[StretchProperty.Metadata] = true;
      Metadata.IsReadOnlyValue[StretchProperty.Metadata] = true;
      Metadata.IsReadOnlyValueAccess[StretchProperty.Metadata] = true;

      StyleProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Style", true, false);
      Metadata.IsReadOnly[StyleProperty.Metadata] = true;
      Metadata.IsReadOnlyValue[StyleProperty.Metadata] = true;
      Metadata.IsReadOnlyValueAccess[StyleProperty.Metadata] = true;

      WeightProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Weight", true, false);
      Metadata.IsReadOnly[WeightProperty.Metadata] = false;
      Metadata.IsReadOnlyValue[WeightProperty.Metadata] = true;
      Metadata.IsReadOnlyValueAccess[WeightProperty.Metadata] = false;

      DecorationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Decoration", true, false);
      Metadata.IsReadOnly[DecorationProperty.Metadata] = false;
      Metadata.IsReadOnlyValue[DecorationProperty.Metadata] = true;
      Metadata.IsReadOnlyValueAccess[DecorationProperty.Metadata] = false;

      BoxProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<TextMaterial<V>>("Box", true, false);
      Metadata.IsReadOnly[BoxProperty.Metadata] = false;
      Metadata.IsReadOnlyValue[BoxProperty.Metadata] = false;
      Metadata.IsReadOnlyValueAccess[BoxProperty.Metadata] = false;

      AnchorProperty = LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(BoxProperty, LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ContentBox<V>>("Anchor", true, false));
      Metadata.IsReadOnly[AnchorProperty.Metadata] = false;
      Metadata.IsReadOnlyValue[AnchorProperty.Metadata] = true;
      Metadata.IsReadOnlyValueAccess[AnchorProperty.Metadata] = false;
    }

    /// <summary>
    /// Yields nine descriptors in this fixed order. Outline has no descriptor and is not listed.
    /// </summary>
    public IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        yield return FamilyProperty;
        yield return SizeProperty;
        yield return StretchProperty;
        yield return StyleProperty;
        yield return WeightProperty;
        yield return DecorationProperty;
        yield return ColorProperty;
        yield return BoxProperty;
        yield return AnchorProperty;
      }
    }

    #region Equals methods
    /// <summary>
    /// Colour is compared with Object.Equals, so either colour may be null. The boxes are
    /// compared field by field; the constructor and loader keep Box non-null.
    /// </summary>
    public static Boolean Equals(TextMaterial<V> x, TextMaterial<V> y)
    {
      if (Object.ReferenceEquals(x, y))
        return true;

      if (x == null || y == null)
        return false;

      if (x.Family != y.Family)
        return false;

      // Exact double comparison, so 24.0 and 24.0000001 count as different sizes.
      if (x.Size != y.Size)
        return false;

      if (x.Weight != y.Weight)
        return false;

      if (x.Style != y.Style)
        return false;

      if (x.Stretch != y.Stretch)
        return false;

      if (!Object.Equals(x.Color, y.Color))
        return false;

      if (x.Decoration != y.Decoration)
        return false;

      if (!CurveMaterial<V>.Equals(x.Outline, y.Outline))
        return false;

      ContentBox<V> cpsx = x.Box;
      ContentBox<V> cpsy = y.Box;

      #region Sizes
      if (cpsx.Size != cpsy.Size)
        return false;
      #endregion

      #region Anchor
      if (cpsx.Anchor != cpsy.Anchor)
        return false;
      #endregion

      #region Background
      // SurfaceMaterial.Equals treats two null backgrounds as equal and compares non-null ones by
      // value.
      if (!SurfaceMaterial<V>.Equals(cpsx.Background, cpsy.Background))
        return false;
      #endregion

      #region Alignment
      if (cpsx.HorizontalAlignment != cpsy.HorizontalAlignment)
        return false;

      if (cpsx.VerticalAlignment != cpsy.VerticalAlignment)
        return false;
      #endregion

      #region Padding
      if (cpsx.Padding != cpsy.Padding)
        return false;
      #endregion

      return true;
    }
    #endregion

    #region Serialization
    /// <summary>
    /// Names written here are the names FillProperties reads. "Fill" is never written, and is read
    /// only as a colour fallback.
    /// </summary>
    public void Serialize(ISerializationData data)
    {
      data.AddReferenceType(_family, "Family");
      data.AddValueType(_size, "Size");
      data.AddValueType(_stretch, "Stretch");
      data.AddValueType(_style, "Style");
      data.AddValueType(_weight, "Weight");
      data.AddValueType(_decoration, "Decoration");
      data.Add(_color, "Color", SerializationType.Unknown);
      data.AddReferenceType(_outline, "Outline");
      data.AddReferenceType(_box, "Box");
    }

    #region Activator
    public class Activator : IObjectActivator
    {
      public bool CanFillProperties
      {
        get
        {
          return true;
        }
      }

      #region IObjectActivator Members
      public virtual object CreateObject(IDeserializationData data)
      {
        return new TextMaterial<V>();
      }

      /// <summary>
      /// Writes straight into the private fields of the instance from CreateObject, so the
      /// constructor's size and family checks are not applied to loaded data.
      /// </summary>
      public void FillProperties(IDeserializationData data, object item)
      {
        (item as TextMaterial<V>)._family = (String)data.GetPropertyValue("Family");
        (item as TextMaterial<V>)._size = (Double)data.GetPropertyValue("Size");
        (item as TextMaterial<V>)._stretch = (FontStretches)data.GetPropertyValue("Stretch");
        (item as TextMaterial<V>)._style = (FontStyles)data.GetPropertyValue("Style");
        (item as TextMaterial<V>)._weight = (FontWeights)data.GetPropertyValue("Weight");
        (item as TextMaterial<V>)._decoration = (TextDecorations)data.GetPropertyValue("Decoration");

        TextMaterial<V> mat = (item as TextMaterial<V>);

        // Example: data with no "Color" but a "Fill" surface material whose brush is a ColorBrush
        // takes that brush's colour. With no colour and no such brush, the result is black.
        IColor color = data.GetPropertyValue<IColor>("Color", null);
        if (color == null)
        {
          var fills = data.GetPropertyValue<SurfaceMaterial<V>>("Fill", null);
          if (fills != null && fills.Fill is ColorBrush) color = (fills.Fill as ColorBrush).Color;
          if (color == null) color = Colors.Black;
        }
        mat._color = color;

        mat._outline = (CurveMaterial<V>)data.GetPropertyValue("Outline");

        // A missing box is replaced by a default ContentBox, keeping Box non-null for Equals and
        // the CloneWithChange overloads.
        var box = (ContentBox<V>)data.GetPropertyValue("Box");
        if (box == null) box = new ContentBox<V>();
        mat._box = box;
      }
      #endregion
    }
    #endregion
    #endregion

    #region Duplicate methods
    /// <summary>
    /// The size argument sets the text size, not the box size. A new box copies every field of the
    /// current box except the anchor, which is replaced.
    /// </summary>
    public TextMaterial<V> CloneWithChange(Double size, RelativePositions anchor)
    {
      ContentBox<V> box = new ContentBox<V>(this.Box.Size, anchor, this.Box.HorizontalAlignment, this.Box.VerticalAlignment, this.Box.Padding, this.Box.Background);

      return new TextMaterial<V>(this.Family, size, this.Stretch, this.Style, this.Weight, this.Decoration, this.Outline, this.Color, box);
    }

    /// <summary>
    /// A null colour keeps the current colour. The existing box instance is shared with the copy.
    /// </summary>
    public TextMaterial<V> CloneWithChange(IColor color)
    {
      return new TextMaterial<V>(this.Family, this.Size, this.Stretch, this.Style, this.Weight, this.Decoration, this.Outline, color ?? this.Color, this.Box);
    }

    /// <summary>
    /// Size is replaced, and a null or omitted colour keeps the current one.
    /// </summary>
    public TextMaterial<V> CloneWithChange(Double size, IColor color = null)
    {
      return new TextMaterial<V>(this.Family, size, this.Stretch, this.Style, this.Weight, this.Decoration, this.Outline, color ?? this.Color, this.Box);
    }

    /// <summary>
    /// All five arguments are used as given. A null colour is passed through, since the constructor
    /// does not check colour.
    /// </summary>
    public TextMaterial<V> CloneWithChange(String family, Double size, IColor color, FontWeights weight, FontStyles style)
    {
      return new TextMaterial<V>(family, size, this.Stretch, style, weight, this.Decoration, this.Outline, color, this.Box);
    }

    #endregion

    #region ICloneable Members
    /// <summary>
    /// Returns this same instance; no new object is created.
    /// </summary>
    public object Clone()
    {
      return this;
    }
    #endregion
  }
}
