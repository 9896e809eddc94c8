/*
 * Keeps the one-line dimension's text but drops its visible leader. The line node shrinks to a
 * tiny two-point stub at the end of the outgoing direction, no end marker is produced, and the
 * text is centred along the value direction without a perpendicular shift. The bounding region is
 * built only from the text and that stub, so it stays close to the text.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{
  /// <summary>
  /// One line dimension
  /// </summary>
  public class Dimension1WithoutLines : Dimension1
  {
    public new class Activator : Dimension1.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        // This Activator hides the inherited one, so deserialization creates this type rather than
        // a plain Dimension1.
        return new Dimension1WithoutLines(data.GetPropertyValue<TextMaterial<Vector2>>("TextMaterial", null));
      }
    }

    /// <summary>
    /// Constructor_
    /// </summary>
    /// <param name="textMaterial">Text material</param>
    public Dimension1WithoutLines(TextMaterial<Vector2> textMaterial) : base(textMaterial)
    {
    }

    /// <summary>
    /// Fill bounding region
    /// </summary>
    /// <param name="compoundBoundingRegion"></param>
    public override void FillBoundingRegion(CompoundBoundingRegion<Vector2> compoundBoundingRegion)
    {
      // Each child that exists adds an oriented box in its global transformation; a missing text
      // or line node is simply left out.
      if (TextNode != null)
      {
        compoundBoundingRegion.Children.Add(TextNode.CreateOrientedBoundingBox(TextNode.GlobalTransformation));
      }

      if (LineNode != null)
      {
        compoundBoundingRegion.Children.Add(LineNode.CreateOrientedBoundingBox(LineNode.GlobalTransformation));
      }
    }

    /// <summary>
    /// Update line node
    /// </summary>
    /// <returns></returns>
    protected override ISceneNode<Vector2> UpdateLineNode()
    {
      if (OutgoingDirection.IsZero)
      {
        return null;
      }

      var geometryNode = LineNode as GeometryNode<Polyline>;

      if (geometryNode == null)
      {
        geometryNode = new GeometryNode<Polyline>(new Polyline(new Vector2[0]), Material);
      }
      else
      {
        geometryNode.Material = Material;
      }

      var points = geometryNode.Geometry.Points;

      using (points.SuppressChangeNotifications())
      {
        points.Clear();

        // Both points lie just short of TargetPoint + OutgoingDirection. With target (0,0) and
        // outgoing (0,2) they are (0,1.995) and (0,1.997), a segment 0.002 long.
        var d = OutgoingDirection.Normalized;
        points.Add(TargetPoint + OutgoingDirection - d * 0.005); // there must be two points (why?)
        points.Add(TargetPoint + OutgoingDirection - d * 0.003);
      }

      points.OnItemsReset();

      return geometryNode;
    }

    /// <summary>
    /// Update line end node
    /// </summary>
    /// <returns></returns>
    protected override ISceneNode<Vector2> UpdateLineNodeEnd()
    {
      // Returning null means this variant shows no end marker.
      return null;
    }

    /// <summary>
    /// Update text node
    /// </summary>
    protected override void UpdateTextNode()
    {
      var textNode = TextNode;

      if (textNode == null)
      {
        textNode = new TextNode(Value, TextMaterial);
      }
      else
      {
        textNode.Value = Value;
      }

      if (OutgoingDirection.IsZero == false && ValueDirection.IsZero == false)
      {
        // The text is centred half its width along the value direction from the end of the
        // outgoing direction, with no perpendicular offset as in Dimension1.
        Vector2 position = TargetPoint + OutgoingDirection + ValueDirection.Normalized * textNode.Size.Width / 2;
        textNode.Transformation = MatrixD2.Translation(position);
      }
      else
      {
        textNode.Transformation = MatrixD2.Translation(TargetPoint);
      }

      TextNode = textNode;
    }
  }
}
