/*
 * Builds a two-line dimension in the plane: end markers at CornerA and CornerB, a polyline mesh of
 * extension and dimension lines, and a rotated text node holding the value. UpdateNodes creates or
 * reuses the end nodes and the mesh and fills the mesh through GeneratePoints, using GetTextWidth
 * to leave room for the text. UpdateTextNode places the text between or beside the corners and
 * reads TextYOffset, which depends on the text size and the end node at A. FillBoundingRegion
 * combines the text box, stretched along the corner line, with slightly shrunk end-node boxes.
 */
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Materials;
using System;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Scene.Nodes.D2
{
  /// <summary>
  /// Two line dimension
  /// </summary>
  public class Dimension2 : Dimension2<Vector2>
  {
    public class Activator : Dimension2<Vector2>.Activator
    {
      public override object CreateObject(IDeserializationData data)
      {
        return new Dimension2(data.GetPropertyValue<TextMaterial<Vector2>>("TextMaterial", null));
      }
    }

    /// <summary>
    /// Constructor_
    /// </summary>
    /// <param name="textMaterial">Text material</param>
    public Dimension2(TextMaterial<Vector2> textMaterial) : base(textMaterial)
    {
    }

    /// <summary>
    /// Fill bounding region
    /// </summary>
    /// <param name="compoundBoundingRegion"></param>
    public override void FillBoundingRegion(CompoundBoundingRegion<Vector2> compoundBoundingRegion)
    {
      var obb = TextNode?.CreateOrientedBoundingBox(TextNode?.GlobalTransformation);

      if (obb == null)
      {
        return;
      }

      // inc is 98.5% of CornerA - CornerB, so the two included points lie 1.5% in from each
      // corner. For A (0,0) and B (100,0) they are (98.5,0) and (1.5,0).
      Vector2 inc = (CornerA - CornerB) * 0.985;

      obb.Include(CornerA - inc);
      obb.Include(CornerB + inc);

      compoundBoundingRegion.Children.Add(obb);

      // add points
      if (DimensionEnd != DimensionEnd.OneLine)
      {
        // One-line ends add no separate marker boxes; every other kind shrinks each end box to
        // 98.5% of its half size.
        var obbA = PointAEndNode?.CreateOrientedBoundingBox(PointAEndNode.GlobalTransformation);

        if (obbA != null)
        {
          obbA.HalfSize *= 0.985;
          compoundBoundingRegion.Children.Add(obbA);
        }

        var obbB = PointBEndNode?.CreateOrientedBoundingBox(PointBEndNode.GlobalTransformation);

        if (obbB != null)
        {
          obbB.HalfSize *= 0.985;
          compoundBoundingRegion.Children.Add(obbB);
        }
      }
    }

    /// <summary>
    /// Offset for text from dimension line
    /// </summary>
    protected override double TextYOffset
    {
      get
      {
        if (TextNode == null)
        {
          return 0;
        }

        // v is the half size of the end marker at A, or zero when there is none.
        Vector2 v = Vector2.Zero;
        var bb = PointAEndNode?.BoundingBox;

        if (bb != null)
        {
          v = bb.HalfSize;
        }

        if (InvertEnds) // ends are inverted, so position text right off the end lines
        {
          return v.X2 * 0.25;
        }

        double textWidth = TextNode.Size.Width;
        Vector2 lineDiff = PointB - PointA;
        Vector2 lineDirection = lineDiff.Normalized;
        lineDirection.Abs();
        double off = lineDirection.DotProduct(v) * 4;

        if (textWidth >= lineDiff.Norm - off)
        {
          return v.X2;
        }

        return v.X2 * 0.25;
      }
    }

    /// <summary>
    /// Update nodes
    /// </summary>
    protected override void UpdateNodes()
    {
      Vector2 dia = CornerA - CornerB;
      Vector2 dia2 = CornerB - CornerA; // dim-base

      // Coincident corners give no direction to draw along, so the line mesh is dropped; the end
      // nodes are left as they are.
      if (dia.IsZero)
      {
        LinesNode = null;
      }
      else
      {
        if (InvertEnds)
        {
          // Negating both directions turns each end marker the opposite way at its corner.
          dia.Negate();
          dia2.Negate();
        }

        // End nodes are created only when they are missing; later calls just move and orient them.
        if (PointAEndNode == null)
        {
          PointAEndNode = Helper.CreateDimensionEndNode(DimensionEnd, DimensionEndSize, Material);
        }

        if (PointBEndNode == null)
        {
          PointBEndNode = Helper.CreateDimensionEndNode(DimensionEnd, DimensionEndSize, Material);
        }

        Helper.SetDimensionEndNodeTransformation(PointAEndNode, dia, CornerA);
        Helper.SetDimensionEndNodeTransformation(PointBEndNode, dia2, CornerB);

        var geometryNode = LinesNode as GeometryNode<PolylineMesh>;

        if (geometryNode == null)
        {
          geometryNode = new GeometryNode<PolylineMesh>(new PolylineMesh(new List<Vector2>(), new List<IndexPolyline>()));
        }

        geometryNode.Material = Material;

        // outgoing direction is normalized
        Vector2 v = Vector2.Zero;
        Vector2 w = Vector2.Zero;

        // v and w stay zero without an outgoing direction. Otherwise they are the skipped length
        // and the corner offset laid along the normalized outgoing direction.
        if (OutgoingDirection.IsZero == false)
        {
          var s = SkipedLenght;

          Vector2 odNormalized = OutgoingDirection.Normalized;
          v = odNormalized * s;
          w = odNormalized * CornersOffset;
        }

        /*
               from 
                A          B
                 *--------*
                 |        |
                 |        |
         CornerA +--------+_______ 
                /          \
  lineDirection X           \
               /             * d       x and o - just temporarily constructed points
              /              |\
             /               | \
            /                |  o
           /           o     |   \
          /            |     |    \
         /             |     |     \
        x              |     |      * d + s - v - w
        \              |     |     /
         *----------+--+-----+---* d + s - v
          \         |  |     |
           \        |  |     |
            +-------+--+-----+
            CornerB  d + s
        to
                *------*
                |        \
                |         \
                +---------*
                 \         \
                  \         \
                   *---------*
                 
        follows
                *------o-----*
                |       \     \
                |        \     \
                +---------o----*
                 \         \   /
                  \         \ /
                   *---------* d + s - v - w
        */

        var geometry = geometryNode.Geometry;
        var points = geometry.Points;
        var indices = geometry.ChildrenIndexes;

        // The mesh is emptied and refilled from scratch, and NotifyGeometryChanged is raised once
        // after GeneratePoints has finished.
        points.Clear();
        indices.Clear();

        double widthOfTheContentWritenInDimension = GetTextWidth();

        GeneratePoints(points, indices, PointA, PointB, CornerA, CornerB, v, w, DimensionEndSize, widthOfTheContentWritenInDimension, InvertEnds, InvertEndsTextToRight);

        geometry.NotifyGeometryChanged();

        LinesNode = geometryNode;
      }
    }

    /// <summary>
    /// Get the width of the text
    /// </summary>
    /// <returns></returns>
    protected virtual double GetTextWidth()
    {
      double widthOfTheContentWritenInDimension = 0;

      var bb = TextNode?.BoundingBox;

      if (bb != null)
      {
        var halfSize = bb.HalfSize;

        // The text's half size is projected onto the direction from CornerB to CornerA and
        // doubled; half size (3,1) along (1,0) gives 6.
        Vector2 dn = (CornerA - CornerB).Normalized;
        widthOfTheContentWritenInDimension = System.Math.Abs(halfSize.DotProduct(dn)) * 2;
      }

      return widthOfTheContentWritenInDimension;
    }

    /// <summary>
    /// Update text node
    /// </summary>
    protected override void UpdateTextNode()
    {
      Vector2 p = PointB - PointA;

      // With no span between PointA and PointB, or with no value, there is no text node at all.
      if (p.IsZero || string.IsNullOrEmpty(Value))
      {
        TextNode = null;
      }
      else
      {
        Vector2 w = OutgoingDirection;

        // When no outgoing direction is set, the text's second axis falls back to a perpendicular
        // of the measured span.
        if (w.IsZero)
        {
          w = p.Perpendicular;
        }

        w.Normalize();

        if (InvertText)
        {
          w.Negate();
        }

        var textNode = TextNode;

        if (textNode == null)
        {
          textNode = new TextNode(Value, TextMaterial);
          // A new node is assigned at once because TextYOffset, read further down, returns zero
          // while TextNode is null.
          TextNode = textNode;
        }

        textNode.Value = Value;

        Vector2 tx, ty;
        MatrixD2 perp = MatrixD2.PIHalfNegativeRotation;
        // tx is w transformed by the matrix named PIHalfNegativeRotation and is used as the text's
        // first axis.
        tx = perp.TransformVector(w);

        if (InvertEnds) // text can be placed on the right
        {
          if (InvertEndsTextToRight)
          {
            // With inverted ends the text sits beyond a corner, its centre half a text width plus
            // the end size away from that corner along tx.
            ty = CornerB + tx * (textNode.Size.Width / 2 + DimensionEndSize);
          }
          else // text is placed on the left
          {
            ty = CornerA - tx * (textNode.Size.Width / 2 + DimensionEndSize);
          }
        }
        else
        {
          // Otherwise the anchor is CornerA shifted by half of PointB - PointA.
          ty = CornerA + p / 2;
        }

        // slightly move the text
        ty += w * TextYOffset;

        // The matrix rows hold tx, w and the translation ty, so the text's axes follow the
        // dimension and the text is lifted by TextYOffset along w.
        textNode.Transformation = new MatrixD2(tx.X1, tx.X2, 0, w.X1, w.X2, 0, ty.X1, ty.X2, 1);
      }
    }
  }
}
