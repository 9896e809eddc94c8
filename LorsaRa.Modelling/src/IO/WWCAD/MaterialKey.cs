using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;

namespace LorsaRa.Modelling.IO.WWCAD
{
  /// <summary>A DXF material Key</summary>
  public struct MaterialKey : System.IEquatable<MaterialKey>
  {
    private bool _isVisible;
    private double _thickness;
    private double _lineTypeScale;
    private EntityColor _color;
    private DxfLineType _lineType;
    private DxfLayer _layer;

    private int _hashCode;


    /// <summary>Creates a new instance of <see cref="MaterialKey"/>.</summary>
    /// <param name="isVisible"><c>true</c> if the element is visible; otherwise <c>false</c></param>
    /// <param name="thickness">Thickness of this instance.</param>
    /// <param name="lineTypeScale">The line type scale.</param>
    /// <param name="color">The color.</param>
    /// <param name="lineType">The line type.</param>
    /// <param name="layer">The layer.</param>
    public MaterialKey(bool isVisible,
                       double thickness,
                       double lineTypeScale,
                       EntityColor color,
                       DxfLineType lineType,
                       DxfLayer layer)
    {
      IsVisible = isVisible;
      Thickness = thickness;
      Color = color;
      Linetype = lineType;
      Layer = layer;
      LineTypeScale = lineTypeScale;
      // The hash mixes thickness, colour RGB, line type name, layer name and visibility with XOR.
      // Line type scale is left out, so keys that differ only in scale share a hash and are told
      // apart by Equals.
      _hashCode = Thickness.GetHashCode();
      // A null colour, line type or layer adds nothing to the hash, so a null reference hashes the
      // same as a missing one.
      if (Color != null)
      {
        _hashCode ^= Color.R.GetHashCode()
                   ^ Color.G.GetHashCode()
                   ^ Color.B.GetHashCode();
      }
      if (Linetype != null)
      {
        _hashCode ^= Linetype.Name.GetHashCode();
      }
      // A layer whose name is null is skipped here, like a null layer.
      if (Layer != null && Layer.Name != null)
      {
        _hashCode ^= Layer.Name.GetHashCode();
      }
      // Visibility is mixed in last; XOR order does not change the result.
      _hashCode ^= IsVisible.GetHashCode();
    }

    /// <summary>Gets a value indicating whether this instance is visible.</summary>
    /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
    public bool IsVisible
    { get { return _isVisible; }
      private set { _isVisible = value; }
    }

    /// <summary>Gets the thickness.</summary>
    /// <value>The thickness.</value>
    public double Thickness
    { get { return _thickness; }
      private set { _thickness = value; }
    }

    /// <summary>Gets the line type scale.</summary>
    /// <value>The line type scale.</value>
    public double LineTypeScale
    { get { return _lineTypeScale; }
      private set { _lineTypeScale = value; }
    }

    /// <summary>Gets the color.</summary>
    /// <value>The color.</value>
    public EntityColor Color
    { get { return _color; }
      private set { _color = value; }
    }

    /// <summary>Gets the linetype.</summary>
    /// <value>The linetype.</value>
    public DxfLineType Linetype
    { get { return _lineType; }
      private set { _lineType = value; }
    }

    /// <summary>Gets the layer.</summary>
    /// <value>The layer.</value>
    public DxfLayer Layer
    { get { return _layer; }
      private set { _layer = value; }
    }

    /// <summary>Serves as a hash function for a particular type. This is used by some .net framework
    /// internal functionality. </summary>
    public override int GetHashCode()
    {
      // The hash is computed once in the constructor. The setters are private and only the
      // constructor calls them, so the cached value stays in step with the fields.
      return _hashCode;
    }

    /// <summary>Serves as the standard equals functionality for this type.</summary>
    /// <param name="obj">The object.</param>
    /// <returns><c>true</c> if parameter is equal; otherwise <c>false</c></returns>
    public override bool Equals(object obj)
    {
      // This is an unboxing cast, so obj must be a boxed MaterialKey.
      var other = (MaterialKey)obj;
      return Equals(other);
    }    

    /// <summary>Determines whether the specified <see cref="MaterialKey"/> is equal to this instance.</summary>
    /// <param name="other">The other.</param>
    /// <returns> <c>true</c> if materials are equal; otherwise <c>false</c>. </returns>
    public bool Equals(MaterialKey other)
    {
      if (IsVisible != other.IsVisible)
        return false;
      if (Thickness != other.Thickness)
        return false;
      if (LineTypeScale != other.LineTypeScale)
        return false;
      // Colours are compared only by R, G and B; other parts of EntityColor do not affect equality
      // here.
      if (Color != null && other.Color != null)
      {
        if (Color.R != other.Color.R
         || Color.G != other.Color.G
         || Color.B != other.Color.B)
        {
          return false;
        }
      }
      // Line types match by name alone, compared ordinally. Two null line types count as equal,
      // and one null against one set does not.
      if (Linetype != null && other.Linetype != null)
      {
        if (!string.Equals(Linetype.Name,
                           other.Linetype.Name))
          return false;
      }
      else if (Linetype != null || other.Linetype != null)
        return false;
      // Layers follow the same name-only rule as line types. Two layers whose names are both null
      // are equal.
      if (Layer != null && other.Layer != null)
      {
        if (!string.Equals(Layer.Name,
                           other.Layer.Name))
          return false;
      }
      else if (Layer != null || other.Layer != null)
        return false;
      return true;
    }
  }
}
