/*
 * Binds the generic text material to Vector2. It exposes the outline as the 2D CurveMaterial type,
 * narrows Clone to the 2D type, and supplies an Activator that creates a default-constructed
 * instance for deserialization.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene.Materials;

namespace LorsaRa.Modelling.Scene.Materials.D2
{
  /// <summary>Instantiates the text material starting from the <see cref="LorsaRa.Modelling.Scene.Materials.TextMaterial{V}"/> class.</summary>
  public class TextMaterial : Materials.TextMaterial<Vector2>
  {
    /// <summary>
    /// Only family, size, stretch, style, weight, decoration, outline, color and box are forwarded
    /// to the base constructor.
    /// </summary>
    public TextMaterial(
      string family, double size, FontStretches stretch, FontStyles style, FontWeights weight,
      TextDecorations decoration, bool enableOutline, CurveMaterial outline, bool enableFill,
      IColor color, ContentBox<Vector2> box)
      : base(
        family, size, stretch, style, weight, decoration, outline, color, box)
    {
    }

    public TextMaterial(string family, double size)
      : base(family, size)
    {
    }

    public TextMaterial()
    {
    }

    public CurveMaterial Outline
    {
      get
      {
        // An outline held by the base that is not a 2D CurveMaterial reads as null here.
        return base.Outline as CurveMaterial;
      }
      set
      {
        base.Outline = value;
      }
    }

    public new TextMaterial Clone()
    {
      // Converted with as, so a base clone of another type yields null.
      return base.Clone() as TextMaterial;
    }

    public new class Activator : Materials.TextMaterial<Vector2>.Activator
    {
      /// <summary>
      /// No saved value is read in this method; the instance comes from the parameterless
      /// constructor.
      /// </summary>
      public override object CreateObject(IDeserializationData data)
      {
        return new TextMaterial();
      }
    }
  }
}
