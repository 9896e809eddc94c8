/*
 * Draws a one-line dimension in the plane: a polyline from the target point along the outgoing
 * direction and then along the value direction under the text, an end marker at the target point,
 * and a text node holding the value. UpdateLineNode, UpdateLineNodeEnd and UpdateTextNode each
 * rebuild one of these parts from the same target point and direction properties. The nested
 * Activator recreates the node during deserialization from its stored text material.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Materials;
using System;
using System.Linq;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{
  /// <summary>
  /// One line dimension
  /// </summary>
  public class Dimension1 : Dimension1<Vector2>
  {
    public class Activator : Dimension1<Vector2>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        // The text material is read before construction because the constructor needs it; a
        // missing property yields null.
        return new Dimension1(data.GetPropertyValue<TextMaterial<Vector2>>("TextMaterial", null));
      }
    }

    /// <summary>
    /// Constructor_
    /// </summary>
    /// <param name="textMaterial">Text material</param>
    public Dimension1(TextMaterial<Vector2> textMaterial) : base(textMaterial)
    {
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

      // An existing polyline node is reused and only its material is refreshed; any other kind of
      // line node is replaced by a new one.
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

      // Points are rewritten with change notifications suppressed, and OnItemsReset afterwards
      // announces the whole batch as one reset.
      using (points.SuppressChangeNotifications())
      {
        points.Clear();

        // Closed ends start the line DimensionEndSize along the outgoing direction. For example,
        // target (0,0), outgoing (0,4) and size 1 give (0,1) then (0,4), followed by a point one
        // text width further along the value direction.
        if (DimensionEnd == DimensionEnd.ClosedBorder || DimensionEnd == DimensionEnd.ClosedFilled)
        {
          points.Add(TargetPoint + OutgoingDirection.Normalized * DimensionEndSize);
        }
        else
        {
          points.Add(TargetPoint);
        }

        if (OutgoingDirection.IsZero == false)
        {
          points.Add(TargetPoint + OutgoingDirection);
        }

        if (TextNode != null)
        {
          if (ValueDirection.IsZero == false)
          {
            points.Add(points.Last() + ValueDirection.Normalized * TextNode.Size.Width);
          }
        }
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
      if (OutgoingDirection.IsZero)
      {
        return null;
      }

      var geometryNode = Helper.CreateDimensionEndNode(DimensionEnd, DimensionEndSize, Material);

      // The end marker sits at the target point, facing against the outgoing direction; a new node
      // is built on every call.
      Helper.SetDimensionEndNodeTransformation(geometryNode, OutgoingDirection.Negated, TargetPoint);

      return geometryNode;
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
        // slightly move the text
        Vector2 position = TargetPoint + OutgoingDirection + ValueDirection.Normalized * textNode.Size.Width / 2;
        // Taking the absolute X2 keeps the text offset on the non-negative X2 side of the value
        // line, whichever way that line points.
        Vector2 perp = ValueDirection.Perpendicular;
        perp.X2 = System.Math.Abs(perp.X2);
        position += perp * TextYOffset; // give text a space to be readable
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
