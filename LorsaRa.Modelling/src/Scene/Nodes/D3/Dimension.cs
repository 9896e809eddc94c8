/*
 * Provides the 3D (Vector3) versions of the scene nodes: a linear dimension annotation, a group
 * node and a geometry node that can be cut by a plane, plus helpers that build dimension-end
 * glyphs and read plane data in world space. Dimension2.UpdateNodes builds both end nodes through
 * Helper.CreateDimensionEndNode and refills a polyline mesh through GeneratePoints. UpdateTextNode
 * places the label using TextYOffset, which measures the A end node. UpdateNodes in turn reads the
 * text node's bounding box. Each of these steps therefore sees whatever the other one produced
 * last.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;
using LorsaRa.Modelling.Scene.Materials;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Line = LorsaRa.Math.LinearAlgebra.Geometry.D3.Line;
using Polygon = LorsaRa.Math.LinearAlgebra.Geometry.D3.Polygon;
using Polyline = LorsaRa.Math.LinearAlgebra.Geometry.D3.Polyline;

namespace LorsaRa.Modelling.Scene.Nodes.D3
{
    /// <summary>
    /// Three-dimensional linear dimension: it turns the corners, points and outgoing direction from
    /// the generic base into end glyphs, a line mesh and an oriented text label.
    /// </summary>
    public class Dimension2 : Nodes.Dimension2<Vector3>
    {
        public Dimension2(TextMaterial<Vector3> textMaterial)
            : base(textMaterial)
        {
        }

        /// <summary>
        /// Adds the text's oriented box to the region, then, unless ends are OneLine, adds shrunken
        /// boxes for both end glyphs; nothing is added when there is no text node.
        /// </summary>
        public override void FillBoundingRegion(CompoundBoundingRegion<Vector3> compoundBoundingRegion)
        {
            if (TextNode == null)
                return;

            var textBoundingBox = TextNode.CreateOrientedBoundingBox(TextNode.GlobalTransformation);
            var halfSize = textBoundingBox.HalfSize;
            // The perpendicular of the outgoing direction is brought into the box's local frame,
            // then made absolute and normalized so each component is a 0..1 weight per local axis.
            var outgoingDirection = OutgoingDirection.Perpendicular;
            if (textBoundingBox.Transformation != null)
                textBoundingBox.Transformation.Inverse.TransformVector(ref outgoingDirection);
            outgoingDirection.Abs();
            outgoingDirection.Normalize();
            // Stretches the box along the dimension line. With corners 10 apart and a local
            // direction of (1,0,0), X1 grows to at least 4.8, so the box spans 9.6 of the 10
            // units. X3 is never changed.
            var len = (CornerA - CornerB).Norm * 0.48;
            halfSize.X1 = System.Math.Max(halfSize.X1, len * outgoingDirection.X1);
            halfSize.X2 = System.Math.Max(halfSize.X2, len * outgoingDirection.X2);
            textBoundingBox.HalfSize = halfSize;

            compoundBoundingRegion.Children.Add(textBoundingBox);

            if (DimensionEnd != Dimensions.DimensionEnd.OneLine)
            {
                // For other then oneline ends, the point ends are in A and B
                var endBoundingBox = PointAEndNode?.CreateOrientedBoundingBox(PointAEndNode.GlobalTransformation);
                if (endBoundingBox != null)
                {
                    // Each end box keeps 95% of its half size, so it is slightly smaller than the
                    // glyph it wraps.
                    endBoundingBox.HalfSize *= 0.95;
                    compoundBoundingRegion.Children.Add(endBoundingBox);
                }

                endBoundingBox = PointBEndNode?.CreateOrientedBoundingBox(PointBEndNode.GlobalTransformation);
                if (endBoundingBox != null)
                {
                    endBoundingBox.HalfSize *= 0.95;
                    compoundBoundingRegion.Children.Add(endBoundingBox);
                }
            }
        }


        /// <summary>
        /// Distance the label is pushed along the width direction, taken from the A end glyph's
        /// half size X2 (zero if that node or the text is missing).
        /// </summary>
        protected override double TextYOffset
        {
            get
            {
                if (TextNode == null)
                    return 0;

                var endSize = Vector3.Zero;
                var bb = PointAEndNode?.BoundingBox;
                if (bb != null)
                    endSize = bb.HalfSize;

                // With inverted ends the label sits outside the corners, so only a quarter of the
                // glyph height is used.
                if (InvertEnds)
                    return endSize.X2 / 4;

                var textLength = TextNode.Size.Width;
                
                var diff = PointB - PointA;
                var diffLen = (diff).Norm;
                var diffDirection = (diff).Normalized;
                diffDirection.Abs();
                // Room taken by both ends along the line: the end half size projected on the
                // direction, doubled for full size and doubled again for two ends. For a length of
                // 20 along X1 with end half size (2,1,0), space is 8. A text width of 10 fits (10
                // < 12) and gives 0.25. A width of 13 does not fit and gives 1.
                var space = diffDirection.DotProduct(endSize) * 2 * 2;
                if (textLength < diffLen - space)
                    return endSize.X2 / 4;

                return endSize.X2;
            }
        }


        /// <summary>
        /// Rebuilds the end glyph nodes and the polyline mesh of the dimension lines from the
        /// current corners, points and offsets.
        /// </summary>
        protected override void UpdateNodes()
        {
            var dirAtoB = CornerA - CornerB;
            var dirBtoA = CornerB - CornerA;
            // With coincident corners or no outgoing direction the lines are dropped. The end
            // nodes are not rebuilt and keep their previous values.
            if (dirAtoB.IsZero || OutgoingDirection.IsZero)
            {
                LinesNode = null;
                return;
            }

            // Each glyph's tip is placed at its corner with its wings trailing toward the other
            // corner. Negating both directions flips the wings outward for inverted ends.
            if (InvertEnds)
            {
                dirAtoB.Negate();
                dirBtoA.Negate();
            }

            // This normal is matched to the glyph's local -E3 in CreateDimensionEndNode, so each
            // glyph lies in the plane spanned by the dimension line and the outgoing direction.
            var cross = dirBtoA.CrossProduct(OutgoingDirection);
            var endCrossDirection = cross.Normalized;
            PointAEndNode = Helper.CreateDimensionEndNode(DimensionEnd, dirAtoB, endCrossDirection, CornerA, DimensionEndSize, Material);
            PointBEndNode = Helper.CreateDimensionEndNode(DimensionEnd, dirBtoA, endCrossDirection, CornerB, DimensionEndSize, Material);

            // An existing mesh node is reused and its point and index lists are cleared and
            // refilled in place. A new empty mesh is made only when LinesNode is something else or
            // null.
            if (!(LinesNode is GeometryNode<PolylineMesh> geometryNode))
            {
                geometryNode = new GeometryNode<PolylineMesh>(new PolylineMesh(new List<Vector3>(), new List<IndexPolyline>()));
            }

            geometryNode.Material = Material;

            Vector3 outgoingPositionOffset = Vector3.Zero;
            Vector3 outgoingCornersOffset = Vector3.Zero;
            if (!OutgoingDirection.IsZero)
            {
                var normalizedDirection = OutgoingDirection.Normalized;
                // Both offsets lie along the unit outgoing direction, scaled by SkipedLenght and
                // CornersOffset respectively.
                outgoingPositionOffset = normalizedDirection * SkipedLenght;
                outgoingCornersOffset = normalizedDirection * CornersOffset;
            }


            var polylineMesh = geometryNode.Geometry;
            var points = polylineMesh.Points;
            var indexes = polylineMesh.ChildrenIndexes;
            points.Clear();
            indexes.Clear();

            double textLen = 0;
            var textBB = TextNode?.BoundingBox;
            if (textBB != null)
            {
                var textDir = textBB.HalfSize;
                // The text's extent along the corner line is its half size projected on that line
                // and doubled. A half size of (3,0.5,0) with direction E1 gives 6. It stays 0
                // without a text node.
                textLen = System.Math.Abs(textDir.DotProduct((CornerA - CornerB).Normalized)) * 2;
            }
            GeneratePoints(points, indexes, PointA, PointB, CornerA, CornerB, outgoingPositionOffset, outgoingCornersOffset, DimensionEndSize, textLen, InvertEnds, InvertEndsTextToRight);

            // Raised after the lists are refilled so listeners see the complete new geometry.
            polylineMesh.NotifyGeometryChanged();

            LinesNode = geometryNode;
        }


        /// <summary>
        /// Creates or reuses the label node and sets its value, orientation and position from
        /// PointA to PointB; a zero-length span removes the label.
        /// </summary>
        protected override void UpdateTextNode()
        {
            var dir = PointB - PointA;
            if (dir.IsZero)
            {
                TextNode = null;
                return;
            }

            var up = OutgoingDirection;
            // Without an outgoing direction the label's up vector falls back to a perpendicular of
            // the span.
            if (up.IsZero)
                up = dir.Perpendicular;

            var dimensionWidthDirection = up.Normalized;
            if (InvertText)
                dimensionWidthDirection.Negate();

            var textNode = TextNode ?? (TextNode = new TextNode(Value, TextMaterial));
            textNode.Value = Value;
            var ydir = !dir.IsZero ? dir.Normalized : Vector3.E1;
            // Normal placement is CornerA plus half the point span. Inverted ends put the label
            // past CornerB, or before CornerA, by half the text width plus the end size.
            var textNodePosition = InvertEnds ?
                (InvertEndsTextToRight ? (CornerB + ydir * ((textNode.Size.Width / 2) + DimensionEndSize)) : (CornerA - ydir * ((textNode.Size.Width / 2) + DimensionEndSize)))
                : (CornerA + (dir / 2));
            textNodePosition += dimensionWidthDirection * TextYOffset;
            var xDir = ydir.CrossProduct(dimensionWidthDirection).Normalized;
            // Rows hold the axes: R1 runs along the span, R2 along the width direction, R3 along
            // their cross product and R4 holds the translation. For a span of (10,0,0) with up
            // (0,1,0), the rows are E1, E2, E3.
            var textNodeTransformation = new MatrixD3()
            {
                R1 = new Vector4(ydir, 0),
                R2 = new Vector4(dimensionWidthDirection, 0),
                R3 = new Vector4(xDir, 0),
                R4 = new Vector4(textNodePosition, 1),
            };
            textNode.Transformation = textNodeTransformation;

            TextNode = textNode;
        }
    }


    public class GroupNode : Nodes.GroupNode<Vector3>
    {
        public GroupNode()
        {
        }

        public GroupNode(params ISceneNode<Vector3>[] children)
            : base(children)
        {
        }

        public GroupNode(List<ISceneNode<Vector3>> children)
            : base(children)
        {
        }

        /// <summary>
        /// Deserialization factory; it returns an empty group.
        /// </summary>
        public new class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new GroupNode();
            }
        }
    }
    public class GeometryNode<T> : Nodes.GeometryNode<T, Vector3>, IGeometryNode, Scene.Nodes.IGeometryNode<Vector3>, IPlaneIntersectable
        where T : class, Math.LinearAlgebra.Geometry.D3.IGeometry
    {
        public GeometryNode(T geometry) : base(geometry)
        {
        }

        public GeometryNode(T geometry, IMaterial<Vector3> material) : base(geometry, material)
        {
        }

        GeometryNode() : base()
        {
        }

        /// <summary>
        /// Moves the plane into the node's local space with the inverse global transformation, then
        /// lets the geometry compute the cut with the given tolerance.
        /// </summary>
        public PlaneIntersection Intersection(Vector3 normal, double d, double tolerance)
        {
            var inverseTransform = InverseGlobalTransformation;
            if (inverseTransform != null)
                Plane.Transform(inverseTransform, ref normal, ref d);
            return Geometry.Intersection(normal, d, tolerance);
        }

        public new class Activator : SceneNode<Vector3>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Reads "Geometry" cast to T and "Material", with null as the default material.
                return new GeometryNode<T>(
                    (T)data.GetPropertyValue("Geometry"),
                    data.GetPropertyValue<IMaterial<Vector3>>("Material", null));
            }
        }
    }

    /// <summary>
    /// Glyph builders work in the local XY plane with the tip at the origin and the body toward -X,
    /// at the given size.
    /// </summary>
    public static class Helper
    {
        public static Polyline CreateThinDimensionEnd(double size)
        {
            var line = new Polyline();
            line.Points.Add(new Vector3(-size, size / 4, 0));
            line.Points.Add(new Vector3(0, 0, 0));
            // The thin end's wings reach ±size/4, while the wide end below reaches ±size.
            line.Points.Add(new Vector3(-size, -size / 4, 0));
            return line;
        }

        public static Polyline CreateWideDimensionEnd(double size)
        {
            var line = new Polyline();
            line.Points.Add(new Vector3(-size, size, 0));
            line.Points.Add(new Vector3(0, 0, 0));
            line.Points.Add(new Vector3(-size, -size, 0));
            return line;
        }

        public static Polyline CreateClosedBorderDimensionEnd(double size)
        {
            var line = new Polyline();
            line.Points.Add(new Vector3(-size, size / 4, 0));
            line.Points.Add(new Vector3(0, 0, 0));
            line.Points.Add(new Vector3(-size, -size / 4, 0));
            // Repeating the first point closes the outline as a polyline.
            line.Points.Add(new Vector3(-size, size / 4, 0));
            return line;
        }

        public static Polygon CreateClosedFilledDimensionEnd(double size)
        {
            var line = new Polygon();
            line.Points.Add(new Vector3(-size, size / 4, 0));
            line.Points.Add(new Vector3(0, 0, 0));
            line.Points.Add(new Vector3(-size, -size / 4, 0));
            return line;
        }

        public static Line CreateOneLineDimensionEnd(double size)
        {
            // A diagonal slash centred on the origin from (-size/2,-size/2) to (size/2,size/2), so
            // its length is size·√2.
            return new Line(new Vector3(-size / 2, -size / 2, 0), new Vector3(size / 2, size / 2, 0));
        }


        public static ISceneNode<Vector3> CreateDimensionEndNode(Dimensions.DimensionEnd dimensionEnd, Vector3 direction,
            Vector3 cross, Vector3 position, double size, SurfaceMaterial<Vector3> material)
        {
            ISceneNode<Vector3> endNode = null;
            switch (dimensionEnd)
            {
                case Dimensions.DimensionEnd.Thin:
                    endNode = Nodes.Helper.Node3D(CreateThinDimensionEnd(size), material);
                    break;
                case Dimensions.DimensionEnd.Wide:
                    endNode = Nodes.Helper.Node3D(CreateWideDimensionEnd(size), material);
                    break;
                case Dimensions.DimensionEnd.ClosedBorder:
                    endNode = Nodes.Helper.Node3D(CreateClosedBorderDimensionEnd(size), material);
                    break;
                case Dimensions.DimensionEnd.ClosedFilled:
                    endNode = Nodes.Helper.Node3D(CreateClosedFilledDimensionEnd(size), material);
                    break;
                case Dimensions.DimensionEnd.OneLine:
                    endNode = Nodes.Helper.Node3D(CreateOneLineDimensionEnd(size), material);
                    break;
            }
            // Rotates local E1 onto the direction first, then checks where local -E3 ended up.
            var r = MatrixD3.Rotation(Vector3.E1, direction, Vector3.Zero);
            endNode.Transform(r);
            var currentCross = Vector3.E3Negated;
            r.TransformVector(ref currentCross);

            // If the rotated -E3 differs from the requested cross vector, the glyph is rolled
            // about its direction by the angle between them.
            if (currentCross != cross)
                endNode.Transform(MatrixD3.Rotation(direction, Math.LinearAlgebra.Helper.Angle(currentCross, cross), Vector3.Zero));
            // Translation comes last so the rotations above turn the glyph about its tip at the
            // origin.
            endNode.Transform(MatrixD3.Translation(position));
            return endNode;
        }

        /// <summary>
        /// World-space normal of a node's planar geometry, or the zero vector if the node carries
        /// no planar geometry.
        /// </summary>
        public static Vector3 WorldSpacePlaneNormal(this ISceneNode<Vector3> sceneNode)
        {
            Debug.Assert(sceneNode != null);
            var planarGeometry = ((sceneNode as IGeometryNode<Vector3>)?.Geometry) as IPlanarGeometry;
            if (planarGeometry == null)
                return Vector3.Zero;
            var normal = planarGeometry.PlaneNormal;
            sceneNode.GlobalTransformation?.TransformVector(ref normal);
            return normal;
        }

        /// <summary>
        /// World-space plane as a normal and offset pair. It returns null rather than zero when the
        /// geometry is not planar, and transforms both parts together when a global transformation
        /// exists.
        /// </summary>
        public static Tuple<Vector3, double> WorldSpacePlaneData(this ISceneNode<Vector3> sceneNode)
        {
            Debug.Assert(sceneNode != null);
            var planarGeometry = ((sceneNode as IGeometryNode<Vector3>)?.Geometry) as IPlanarGeometry;
            if (planarGeometry == null)
                return null;
            var normal = planarGeometry.PlaneNormal;
            var d = planarGeometry.PlaneD;
            if (sceneNode.GlobalTransformation != null)
                Plane.Transform(sceneNode.GlobalTransformation, ref normal, ref d);
            return new Tuple<Vector3, double>(normal, d);
        }
    }
}
