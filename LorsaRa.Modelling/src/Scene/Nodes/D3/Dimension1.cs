/*
 * Rebuilds the three scene nodes of a 3D dimension from TargetPoint, OutgoingDirection and
 * ValueDirection: a polyline, an end marker and a text label. The line node reads TextNode's width
 * to size its last leg, so it uses whichever text node is set when it runs. A zero
 * OutgoingDirection drops the line and the end marker and puts the text at TargetPoint.
 */
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using System.Linq;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
    public class Dimension1 : Dimension1<Vector3>
    {
        public Dimension1(TextMaterial<Vector3> textMaterial) : base(textMaterial)
        {
        }

        /// <summary>
        /// Reuses the existing polyline node when there is one. Otherwise it creates a new node, so
        /// the line node keeps its identity across updates.
        /// </summary>
        protected override ISceneNode<Vector3> UpdateLineNode()
        {
            if (OutgoingDirection.IsZero) return null;
            GeometryNode<Polyline> result = LineNode as GeometryNode<Polyline>;
            if (result == null)
                result = new GeometryNode<Polyline>(new Polyline(), Material);
            else
                result.Material = Material;
            Polyline polyline = result.Geometry;
            var points = polyline.Points;
            using (points.SuppressChangeNotifications())
            {
                polyline.Points.Clear();
                // A closed border starts the line DimensionEndSize along the outgoing direction
                // instead of at TargetPoint. Example: target at the origin, outgoing (0,2,0),
                // value (1,0,0), text width 3 and size 0.5 give the points (0,0.5,0), (0,2,0) and
                // (3,2,0).
                if (DimensionEnd == Dimensions.DimensionEnd.ClosedBorder)
                    points.Add(TargetPoint + OutgoingDirection.Normalized * DimensionEndSize);
                else
                    points.Add(TargetPoint);
                points.Add(TargetPoint + OutgoingDirection);
                if (TextNode != null) points.Add(points.Last() + ValueDirection.Normalized * TextNode.Size.Width);
            }
            // Edits inside the block send no notifications, so this single reset tells listeners
            // about the whole rebuild.
            points.OnItemsReset();
            return result;
        }

        protected override ISceneNode<Vector3> UpdateLineNodeEnd()
        {
            Vector3 outgoingDirection = OutgoingDirection;
            if (outgoingDirection.IsZero) return null;
            // The marker points back from the elbow toward TargetPoint. Its normal is
            // perpendicular to both the outgoing and the value direction.
            outgoingDirection = -outgoingDirection;
            Vector3 normal;
            normal = (OutgoingDirection.CrossProduct(ValueDirection)).Normalized;
            return Helper.CreateDimensionEndNode(DimensionEnd, outgoingDirection, normal, TargetPoint, DimensionEndSize, Material);
        }

        protected override void UpdateTextNode()
        {
            TextNode<Vector3> text = TextNode;
            if (text == null)
                text = new TextNode(Value, TextMaterial);
            else
                text.Value = Value;
            // The label sits half of ValueDirection past the elbow at TargetPoint +
            // OutgoingDirection.
            if (!OutgoingDirection.IsZero)
                text.Transformation = MatrixD3.Translation(TargetPoint + OutgoingDirection + ValueDirection / 2);
            else
                text.Transformation = MatrixD3.Translation(TargetPoint);
            TextNode = text;
        }
    }
}
