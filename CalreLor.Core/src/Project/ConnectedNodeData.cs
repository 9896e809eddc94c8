/*
 * Reshapes a line or polyline geometry node so its last point reaches a given end, and pairs it
 * with a separate scene node whose global transformation is read at construction. SetEnd takes
 * each new end in scene coordinates and maps it into the connected node's local space. A Line
 * keeps its shape while the end stays axis-aligned with its start. Otherwise the Line is swapped
 * in its parent for an equivalent Polyline node. From then on SetEnd keeps the path orthogonal by
 * inserting, moving or dropping one corner point before the end.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;
using System;

namespace CalreLor.Core.Project
{
    public class ConnectedNodeData
    {
        /// <summary>
        /// True while the polyline's last two points are a corner inserted by SetEnd and the end
        /// itself; it decides whether SetEnd moves that corner or inserts a new one.
        /// </summary>
        private bool _addedPoint;


        public ConnectedNodeData(Vector2 connectedPoint, IGeometryNode<Vector2> connectedNode, ISceneNode<Vector2> draggedNode)
        {
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(connectedNode, "connectedNode");
            LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(draggedNode, "draggedNode");
            if (connectedNode == draggedNode)
                throw new InvalidOperationException("Connected node and dragged node can not be the same.");
            this.ConnectedPoint = connectedPoint;
            this.DraggedNode = draggedNode;
            this.ConnectedNode = connectedNode;
            // Read once here; SetEnd never changes it.
            this.OriginalTransformation = draggedNode.GlobalTransformation;
        }

        public Vector2 ConnectedPoint
        {
            get;
            private set;
        }


        public IGeometryNode<Vector2> ConnectedNode
        {
            get;
            private set;
        }


        public ITransformation<Vector2, double> OriginalTransformation
        {
            get; 
            private set; 
        }


        public ISceneNode<Vector2> DraggedNode
        {
            get;
            private set;
        }


        public void SetEnd(Vector2 end, ISceneManager<Vector2> sceneManager)
        {
            // The geometry's points are stored in the node's local space, so end is mapped through
            // the inverse global transformation; with no global transformation it is used as is.
            ITransformation<Vector2, double> gt = ConnectedNode.GlobalTransformation;
            if (gt != null)
                gt.Inverse.TransformPoint(ref end);

            if (ConnectedNode.Geometry is Line)
            {
                Line line = ConnectedNode.Geometry as Line;
                Vector2 dif = line.Start - end;
                // Axis-aligned within 1e-12 means the line stays straight and only its end moves;
                // otherwise a corner is needed, which a Line cannot hold, so the node is replaced
                // first.
                if (dif.IsAxisAligned(1e-12))
                    line.End = end;
                else if (ReplaceLineNodeWithPolylineNode(line, sceneManager))
                {
                    // The replacement keeps the same parent and local transformation, so end is
                    // mapped back to scene coordinates and the recursive call re-enters through
                    // the Polyline branch.
                    if (gt != null)
                        gt.TransformPoint(ref end);
                    this.SetEnd(end, sceneManager);
                    return;
                }
            }
            if (ConnectedNode.Geometry is Polyline)
            {
                Polyline p = ConnectedNode.Geometry as Polyline;
                // The reference point is the one before the end, or the one before the inserted
                // corner when there is one. For points (0,0),(8,0),(8,3) with a corner added,
                // index 1 drops to 0, so prevPoint is (0,0). The clamp covers a polyline with
                // fewer than two points.
                int index = p.Points.Count - 2;
                if (_addedPoint && p.Points.Count > 2)
                    index--;
                if (index < 0)
                    index = 0;

                Vector2 prevPoint = p.Points[index];
                Vector2 dif = prevPoint - end;
                // End lines up with prevPoint, so any inserted corner is dropped and the end moves
                // directly; no colinear cleanup is needed then.
                if (dif.IsAxisAligned(1e-12))
                {
                    if (_addedPoint)
                    {
                        p.Points.RemoveAt(p.Points.Count - 1);
                        _addedPoint = false;
                    }
                    p.Points[p.Points.Count - 1] = end;
                    return;
                }
                else
                {
                    // The corner takes end's X1 and prevPoint's X2, giving a horizontal then a
                    // vertical segment: with prevPoint (0,0) and end (8,3), points (0,0),(5,0)
                    // become (0,0),(8,0),(8,3).
                    if (_addedPoint)
                    {
                        p.Points[p.Points.Count - 2] = new Vector2(end.X1, prevPoint.X2);
                        p.Points[p.Points.Count - 1] = end;
                    }
                    else
                    {
                        p.Points[p.Points.Count - 1] = new Vector2(end.X1, prevPoint.X2);
                        p.Points.Add(end);
                        _addedPoint = true;
                    }

                }
                p.RemoveColinearEdges();
            }
        }


        /// <summary>
        /// Returns false when there is no parent to hold a replacement, so SetEnd cannot bend the
        /// line. Otherwise it builds a Polyline node from the line's two points, material,
        /// transformation, tag and DP. It takes the old node out of the selected and highlighted
        /// sets, puts the new node at the old node's index among its siblings, and makes it
        /// ConnectedNode.
        /// </summary>
        private bool ReplaceLineNodeWithPolylineNode(Line line, ISceneManager<Vector2> sceneManager)
        {
            if (ConnectedNode.Parent == null)
                return false;

            GeometryNode<Polyline> n = LorsaRa.Modelling.Scene.Nodes.Helper.Node2D<Polyline>(new Polyline(line.Start, line.End), ConnectedNode.Material);
            n.Transformation = ConnectedNode.Transformation;
            n.Tag = ConnectedNode.Tag;
            ConnectedNode.DP.CopyTo(n.DP);
            int index = ConnectedNode.Parent.Children.IndexOf(ConnectedNode);
            sceneManager.SelectedNodes.Remove(ConnectedNode);
            sceneManager.HighlightedNodes.Remove(ConnectedNode);
            ConnectedNode.Parent.Children[index] = n;
            ConnectedNode = n;
            return true;
        }
    }
}
