/*
 * Holds a link between two geometry nodes of a 2D scene and the two text nodes that label it, and
 * works out where a label attaches to a line. GetConnectionPoint handles Line and Polyline
 * geometry. SelectConnectionPoint moves segment ends into global coordinates, and
 * SelectGlobalConnectionPoint picks the end and reports through placeTextAbove where the label
 * goes. Serialize writes all four nodes by reference under names that the nested Activator reads
 * back to rebuild the link through the constructor.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene.Nodes;

using CalreLor.Core.Project;

namespace CalreLor.Core
{
  public class NodeLink : ISerializable
  {
    #region constructor/destructor

    public NodeLink(IGeometryNode<Vector2> firstNode, IGeometryNode<Vector2> secondNode,
                    TextNode<Vector2> fistNodeText, TextNode<Vector2> secondNodeText)
    {
      this.FirstNode = firstNode;
      this.SecondNode = secondNode;
      this.FirstNodeText = fistNodeText;
      this.SecondNodeText = secondNodeText;
    }

    #endregion

    #region properties

    public IGeometryNode<Vector2> FirstNode { get; private set; }
    public IGeometryNode<Vector2> SecondNode { get; private set; }
    public TextNode<Vector2> FirstNodeText { get; private set; }
    public TextNode<Vector2> SecondNodeText { get; private set; }

    #endregion

    #region public methods (ISerializable)

    public void Serialize(ISerializationData data)
    {
      // Stored as references rather than nested copies; these keys must match the ones read in
      // Activator.CreateObject.
      data.Add(this.FirstNode, "FirstNode", SerializationType.Reference);
      data.Add(this.SecondNode, "SecondNode", SerializationType.Reference);
      data.Add(this.FirstNodeText, "FirstNodeText", SerializationType.Reference);
      data.Add(this.SecondNodeText, "SecondNodeText", SerializationType.Reference);
    }

    #endregion

    /// <summary>
    /// Detaches each label from its parent's child list; a label that is null or has no parent is
    /// skipped.
    /// </summary>
    public void RemoveTextNodesFromScene()
    {
      if (this.FirstNodeText?.Parent != null)
      {
        this.FirstNodeText.Parent.Children.Remove(this.FirstNodeText);
      }
      if (this.SecondNodeText?.Parent != null)
      {
        this.SecondNodeText.Parent.Children.Remove(this.SecondNodeText);
      }
    }

    public bool Contains(ISceneNode<Vector2> sceneNode)
    {
      // Compares by reference against all four nodes, so a link matches a node passed as either
      // end or either label.
      return (this.FirstNode == sceneNode) || (this.SecondNode == sceneNode) || (this.FirstNodeText == sceneNode) || (this.SecondNodeText == sceneNode);
    }

    /// <summary>
    /// Geometry other than Line or Polyline, or a polyline with fewer than two points, falls
    /// through to Vector2.Zero with placeTextAbove set to true.
    /// </summary>
    public static Vector2 GetConnectionPoint(SchemeViewModel schemeViewModel, IGeometryNode<Vector2> lineNode, bool left, out bool placeTextAbove)
    {
      ValidationHelper.ValidateNonNullArgument(lineNode, "lineNode");
      ValidationHelper.ValidateNonNullArgument(schemeViewModel, "schemeViewModel");

      if (lineNode.Geometry is Line)
      {
        Line line = lineNode.Geometry as Line;
        return SelectConnectionPoint(schemeViewModel, lineNode, left, line.Start, line.End, out placeTextAbove);
      }
      else if (lineNode.Geometry is Polyline)
      {
        INotifyChangedList<Vector2> points = (lineNode.Geometry as Polyline).Points;
        if (points.Count > 1)
        {
          // The first segment runs from points[0] to points[1], and the last runs backwards from
          // the final point to the one before it, so start is the outer end in both calls.
          Vector2 firstPoint = SelectConnectionPoint(schemeViewModel, lineNode, left, points[0], points[1], out bool placeTextAboveTemp);
          if (points.Count > 2)
          {
            bool placeTextAboveTemp2;
            Vector2 lastPoint = SelectConnectionPoint(schemeViewModel, lineNode, left, points[points.Count - 1], points[points.Count - 2], out placeTextAboveTemp2);
            // Both candidates are already global, so they are compared directly. This call's own
            // flag is discarded, and the flag of the segment whose point wins is returned.
            Vector2 usedPoint = SelectGlobalConnectionPoint(schemeViewModel, lineNode, left, firstPoint, lastPoint, out bool placeTextAboveTemp3);
            if (usedPoint == lastPoint)
            {
              placeTextAbove = placeTextAboveTemp2;
              return usedPoint;
            }
            else
            {
              placeTextAbove = placeTextAboveTemp;
              return usedPoint;
            }
          }
          else
          {
            placeTextAbove = placeTextAboveTemp;
            return firstPoint;
          }
        }
      }
      placeTextAbove = true;
      return Vector2.Zero;
    }

    /// <summary>
    /// Applies the node's global transformation to both ends when one exists, then leaves the
    /// choice to SelectGlobalConnectionPoint.
    /// </summary>
    public static Vector2 SelectConnectionPoint(SchemeViewModel schemeViewModel, IGeometryNode<Vector2> node, bool left, Vector2 start, Vector2 end, out bool placeTextAbove)
    {
      ITransformation<Vector2, double> cumulatedTransformation = node.GlobalTransformation;
      if (cumulatedTransformation != null)
      {
        cumulatedTransformation.TransformPoint(ref start);
        cumulatedTransformation.TransformPoint(ref end);
      }
      return SelectGlobalConnectionPoint(schemeViewModel, node, left, start, end, out placeTextAbove);
    }

    private static Vector2 SelectGlobalConnectionPoint(SchemeViewModel schemeViewModel, IGeometryNode<Vector2> node, bool left, Vector2 start, Vector2 end, out bool placeTextAbove)
    {
      // On a segment whose ends share X1 within 0.001, start is returned early if
      // FindConnectedNodes reports a non-NaN point more than 0.001 away from it; end is then
      // checked the same way.
      if (DoubleHelper.Equal(start.X1, end.X1, 0.001))
      {
        List<Tuple<ISceneNode<Vector2>, Vector2>> startConnectedNodes = schemeViewModel.FindConnectedNodes(node, start);
        if (startConnectedNodes != null)
        {
          foreach (Tuple<ISceneNode<Vector2>, Vector2> tuple in startConnectedNodes)
          {
            Vector2 v = tuple.Item2;
            if (!v.IsNaN() && !(LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(tuple.Item2, start, 0.001)))
            {
              placeTextAbove = start.X2 > end.X2;
              return start;
            }
          }
        }
        List<Tuple<ISceneNode<Vector2>, Vector2>> endConnectedNodes = schemeViewModel.FindConnectedNodes(node, end);
        if (endConnectedNodes != null)
        {
          foreach (Tuple<ISceneNode<Vector2>, Vector2> tuple in endConnectedNodes)
          {
            Vector2 v = tuple.Item2;
            if (!v.IsNaN() && !(LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(tuple.Item2, end, 0.001)))
            {
              placeTextAbove = start.X2 < end.X2;
              return end;
            }
          }
        }
      }
      // Otherwise start is kept unless end lies further left when left is true, or further right
      // when it is false. placeTextAbove is true when the returned point is not below the other
      // end by more than 0.001 in X2. Example with left true, start (5,0) and end (2,3): end wins
      // as 2 < 5, and 3 >= -0.001 gives true.
      Vector2 returnPoint = start;
      placeTextAbove = (end - start).X2 <= 0.001;
      if (left)
      {
        if (end.X1 < returnPoint.X1)
        {
          returnPoint = end;
          placeTextAbove = (end - start).X2 >= -0.001;
        }
      }
      else
      {
        if (end.X1 > returnPoint.X1)
        {
          returnPoint = end;
          placeTextAbove = (end - start).X2 >= -0.001;
        }
      }
      return returnPoint;
    }
    #region inner classes

    /// <summary>
    /// CanFillProperties is false, so the whole link is built in CreateObject and FillProperties
    /// only throws.
    /// </summary>
    public class Activator : IObjectActivator
    {
      public bool CanFillProperties
      {
        get { return false; }
      }

      public object CreateObject(IDeserializationData data)
      {
        return new NodeLink(data.GetPropertyValue<IGeometryNode<Vector2>>("FirstNode"),
        data.GetPropertyValue<IGeometryNode<Vector2>>("SecondNode"),
        data.GetPropertyValue<TextNode<Vector2>>("FirstNodeText"),
        data.GetPropertyValue<TextNode<Vector2>>("SecondNodeText"));
      }

      public void FillProperties(IDeserializationData data, object item)
      {
        throw new NotSupportedException();
      }
    }

    #endregion
  }
}
