using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Factories;
using LorsaRa.Modelling.Scene.Nodes.D3;

namespace LorsaRa.Modelling.Scene
{
    /// <summary>
    /// Contains extension methods and other helper methods.
    /// </summary>
    public static class Helper
    {
        #region constants
        /// <summary>
        /// Guid of the zero layer.
        /// </summary>
        public static Guid ZeroLayerGuid = new Guid("{70EF75F2-7370-4B96-B8FC-82472E9B7EE9}");
		#endregion
		#region constructors
		#endregion
        #region properties
		#endregion
        #region methods
        /// <summary>
        /// Despite of name this doesn't create ISceneNodeLayer dependent object.
        /// Zero layer exists always with same name and guid, and it can't be removed or changed.
        /// </summary>
        /// <returns>Zero layer.</returns>
        public static ISceneNodeLayer CreateZeroLayer()
        {
            // The zero layer is always built with the fixed ZeroLayerGuid and name, so every call
            // gives an equal layer identity.
            return new SceneNodeLayer(ZeroLayerGuid, "Zero layer", false);
        }

        /// <summary>
        /// Creates 3D scene default view mode.
        /// </summary>
        /// <returns>New scene view mode instance.</returns>
        public static ISceneViewMode<Vector3> CreateDefaultSceneViewMode3D()
        {
            // The 3D defaults use a mesh tolerance of 0.005 and solid light-blue surfaces, while
            // the 2D defaults use 0.002 and a wireframe.
            var surfaceMesherParameters = new LorsaRa.Math.LinearAlgebra.Geometry.SurfaceMeshParameters<Vector3>(
                new Math.LinearAlgebra.Geometry.D3.UniformParametricCurveMesher(0.005),
                new Math.LinearAlgebra.Geometry.D3.UniformParametricSurfaceMesher(0.005, false),
                100
                );
            var curve = new Materials.CurveMaterial<Vector3>(
                    1.0,
                    new Modelling.Materials.ColorBrush(LorsaRa.Common.Colors.Colors.Black),
                    Modelling.Materials.CurveDashStyles.Solid,
                    surfaceMesherParameters);
            var surface = new Materials.SurfaceMaterial<Vector3>(
                    Modelling.Materials.SurfaceModes.Solid,
                    new Modelling.Materials.ColorBrush(LorsaRa.Common.Colors.Colors.LightBlue),
                    surfaceMesherParameters,
                    curve);
            
            var textMaterial = new Materials.TextMaterial<Vector3>();

            return new SceneViewMode<Vector3>(surface, textMaterial);
        }

        /// <summary>
        /// Creates 2D scene default view mode.
        /// </summary>
        /// <returns>New scene view mode instance.</returns>
        public static ISceneViewMode<Math.LinearAlgebra.Vector2> CreateDefaultSceneViewMode2D()
        {
            var surfaceMesherParameters = new LorsaRa.Math.LinearAlgebra.Geometry.SurfaceMeshParameters<Vector2>(
                new Math.LinearAlgebra.Geometry.D2.UniformParametricCurveMesher(0.002),
                new Math.LinearAlgebra.Geometry.D2.UniformParametricSurfaceMesher(0.002, false),
                100
                );
            var curve = new Materials.CurveMaterial<Vector2>(
                    2.0,
                    new Modelling.Materials.ColorBrush(LorsaRa.Common.Colors.Colors.Black),
                    Modelling.Materials.CurveDashStyles.Solid,
                    surfaceMesherParameters);
            var surface = new Materials.SurfaceMaterial<Vector2>(
                    Modelling.Materials.SurfaceModes.Wireframe,
                    new Modelling.Materials.ColorBrush(LorsaRa.Common.Colors.Colors.LightGray),
                    surfaceMesherParameters,
                    curve);

            var textMaterial = new Materials.TextMaterial<Vector2>();

            return new SceneViewMode<Vector2>(surface, textMaterial);
        }

        /// <summary>
        /// Retrieves default curve material from scene view mode.
        /// </summary>
        /// <param name="viewMode">View mode.</param>
        /// <returns>Curve material.</returns>
        public static Materials.CurveMaterial<V> DefaultCurveMaterial<V>(this ISceneViewMode<V> viewMode)
            where V : struct, IVector<V, double>
        {
            // Returns null for a null view mode or for a default material that is neither a curve
            // nor a surface; for a surface the wire material is returned.
            if (viewMode == null)
            {
                return null;
            }
            else if (viewMode.DefaultMaterial is Materials.CurveMaterial<V>)
            {
                return viewMode.DefaultMaterial as Materials.CurveMaterial<V>;
            }
            else if (viewMode.DefaultMaterial is Materials.SurfaceMaterial<V>)
            {
                return (viewMode.DefaultMaterial as Materials.SurfaceMaterial<V>).Wire;
            }
            else
            {
                return null;
            }
        }

        public static void RayFromViewportToWorld(this ITransformation<Vector3, double> viewportToWorld, Vector2 onViewportPosition,
            out Vector3 start, out Vector3 direction)
        {
            // Viewport depth 0.0 and 1.0 give two points on the pick ray; start is the depth-0
            // point in world space.
            start = new Vector3(onViewportPosition, 0.0);
            var end = new Vector3(onViewportPosition, 1.0);
            viewportToWorld.TransformPoint(ref start);
            viewportToWorld.TransformPoint(ref end);
            direction = (end - start).Normalized;
        }

        /// <summary>
        /// Creates five planes adjacent to given selection rectangle.
        /// </summary>
        /// <returns>The planes or null if the rectangle is too small.</returns>
        public static Tuple<Vector3, double>[] IntersectionPlanes(this Viewers.ISceneViewer<Vector3> sceneViewer, double left, double right, double bottom, double top)
        {
            // The corners are normalized so that left <= right and top <= bottom; the rectangle
            // can be dragged in any direction.
            if (left > right)
            {
                LorsaRa.Common.Helper.Swap(ref left, ref right);
            }
            if (top > bottom)
            {
                LorsaRa.Common.Helper.Swap(ref top, ref bottom);
            }
            // Rectangles with an area of 0.0001 or less in viewport units return null, so a plain
            // click does not build a selection volume.
            if ((right - left) * (bottom - top) > 0.0001)
            {
                try
                {
                    var intersectionPlanes = new Tuple<Vector3, double>[5];

                    Vector3 leftTopN;
                    Vector3 leftTopFarPoint;
                    Vector3 rightTopN;
                    Vector3 rightTopFarPoint;
                    Vector3 leftBottomN;
                    Vector3 leftBottomFarPoint;
                    Vector3 rightBottomN;
                    Vector3 rightBottomFarPoint;
                    Vector3 leftTopFarPointLeftBottomFarPoint;
                    Vector3 leftTopFarPointRightTopFarPoint;
                    Vector3 leftBottomFarPointRightBottomFarPoint;
                    Vector3 rightTopFarPointRightBottomFarPoint;

                    var transformation = sceneViewer.ViewportToWorld;

                    RayFromViewportToWorld(transformation, new Vector2(left, top), out leftTopN, out leftTopFarPoint);
                    RayFromViewportToWorld(transformation, new Vector2(right, top), out rightTopN, out rightTopFarPoint);
                    RayFromViewportToWorld(transformation, new Vector2(left, bottom), out leftBottomN, out leftBottomFarPoint);
                    RayFromViewportToWorld(transformation, new Vector2(right, bottom), out rightBottomN, out rightBottomFarPoint);

                    // Each ray is sampled at parameter 100 to get a second point on it; together
                    // with the near points this spans the side planes.
                    leftTopFarPointLeftBottomFarPoint =
                        Math.LinearAlgebra.Geometry.Helper.LinePoint(100, leftTopN, leftTopFarPoint);
                    leftTopFarPointRightTopFarPoint =
                        Math.LinearAlgebra.Geometry.Helper.LinePoint(100, rightTopN, rightTopFarPoint);
                    leftBottomFarPointRightBottomFarPoint =
                        Math.LinearAlgebra.Geometry.Helper.LinePoint(100, leftBottomN, leftBottomFarPoint);
                    rightTopFarPointRightBottomFarPoint =
                        Math.LinearAlgebra.Geometry.Helper.LinePoint(100, rightBottomN, rightBottomFarPoint);

                    var planeNormal = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.NormalFromPoints(
                            leftTopN, rightTopN, rightBottomN);
                    // Planes are stored as (normal, d) with d = -n.p, so n.x + d = 0 on the plane;
                    // index 0 is the near plane through three near corners.
                    intersectionPlanes[0] = Tuple.Create(planeNormal, -planeNormal.DotProduct(leftTopN));

                    planeNormal = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.NormalFromPoints(
                            leftTopN, leftTopFarPointLeftBottomFarPoint, leftTopFarPointRightTopFarPoint);
                    intersectionPlanes[1] = Tuple.Create(planeNormal, -planeNormal.DotProduct(leftTopN));

                    planeNormal = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.NormalFromPoints(
                            leftTopN, leftBottomFarPointRightBottomFarPoint, leftTopFarPointLeftBottomFarPoint);
                    intersectionPlanes[2] = Tuple.Create(planeNormal, -planeNormal.DotProduct(leftTopN));

                    planeNormal = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.NormalFromPoints(
                            leftBottomN, rightTopFarPointRightBottomFarPoint, leftBottomFarPointRightBottomFarPoint);
                    intersectionPlanes[3] = Tuple.Create(planeNormal, -planeNormal.DotProduct(leftBottomN));

                    planeNormal = LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane.NormalFromPoints(
                            rightTopN, leftTopFarPointRightTopFarPoint, rightTopFarPointRightBottomFarPoint);
                    intersectionPlanes[4] = Tuple.Create(planeNormal, -planeNormal.DotProduct(rightTopN));

                    return intersectionPlanes;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static double RoundWithTolerance(double value, Math.Geometry.Tolerances tolerance)
        {
            // A DistanceRounding of zero means no rounding, and the value is returned unchanged.
            if (tolerance.DistanceRounding == 0.0)
            {
                return value;
            }
            else
            {
                // This rounds to the nearest multiple by adding half a step and flooring; with
                // step 0.5, 1.3 becomes 1.5 and -1.3 becomes -1.5.
                return (long)System.Math.Floor((value + tolerance.DistanceRounding / 2.0) / tolerance.DistanceRounding) * tolerance.DistanceRounding;
            }
        }

        public static double RoundDownWithTolerance(double value, Math.Geometry.Tolerances tolerance)
        {
            if (tolerance.DistanceRounding == 0.0)
            {
                return value;
            }
            else
            {
                // Truncation is toward zero, so negatives round up in magnitude terms; with step
                // 0.5, 1.3 becomes 1.0 and -1.3 becomes -1.0.
                return (long)(value / tolerance.DistanceRounding) * tolerance.DistanceRounding;
            }
        }

        public static Vector2 GetSize(Vector2 first, Vector2 second, LorsaRa.Math.LinearAlgebra.Geometry.OriginLocation originLocation,
            out Vector2 offset)
        {
            // Both copies start from first and are then clamped component-wise against second,
            // giving the minimum and maximum corners.
            var firstCompare = first;
            var secondCompare = first;

            Vector2.Min(ref firstCompare, second);
            Vector2.Max(ref secondCompare, second);

            var abs = secondCompare - firstCompare;

            switch (originLocation)
            {
                case Math.LinearAlgebra.Geometry.OriginLocation.Center:
                    offset = firstCompare + abs / 2.0;
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.LeftBottom:
                    offset = firstCompare;
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.RightBottom:
                    offset = new Vector2(secondCompare.X1, firstCompare.X2);
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.RightTop:
                    offset = secondCompare;
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.LeftTop:
                    offset = new Vector2(firstCompare.X1, secondCompare.X2);
                    break;
                default:
                    offset = firstCompare + abs / 2.0;
                    break;

            }

            abs.Abs();
            return abs;

        }

        public static Vector2 GetSize(Vector3 first, Vector3 second, LorsaRa.Math.LinearAlgebra.Geometry.OriginLocation originLocation,
            out Vector3 offset)
        {
            var firstCompare = first;
            var secondCompare = first;

            Vector3.Min(ref firstCompare, second);
            Vector3.Max(ref secondCompare, second);

            var abs = secondCompare - firstCompare;

            switch (originLocation)
            {
                case Math.LinearAlgebra.Geometry.OriginLocation.Center:
                    offset = firstCompare + abs / 2.0;
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.LeftBottom:
                    offset = firstCompare;
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.RightBottom:
                    // The corner offsets other than Center and LowerLeft drop Z to 0.0 and keep
                    // only X and Y of the corners.
                    offset = new Vector3(secondCompare.X1, firstCompare.X2, 0.0);
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.RightTop:
                    offset = new Vector3(secondCompare.X1, secondCompare.X2, 0.0);
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation.LeftTop:
                    offset = new Vector3(firstCompare.X1, secondCompare.X2, 0.0);
                    break;
                default:
                    offset = firstCompare + abs / 2.0;
                    break;

            }

            abs.Abs();

            return new Vector2(abs.X1, abs.X2);

        }

        public static Vector3 GetSize(Vector3 first, Vector3 second, LorsaRa.Math.LinearAlgebra.Geometry.OriginLocation3D originLocation,
            out Vector3 offset)
        {
            var firstCompare = first;
            var secondCompare = first;

            Vector3.Min(ref firstCompare, second);
            Vector3.Max(ref secondCompare, second);

            var abs = secondCompare - firstCompare;

            switch (originLocation)
            {
                case Math.LinearAlgebra.Geometry.OriginLocation3D.Center:
                    offset = firstCompare + abs / 2.0;
                    break;
                case Math.LinearAlgebra.Geometry.OriginLocation3D.SidesCenterOnReferencePlane:
                    // Sides are centred at the minimum X and Y corner and placed on the maximum Z.
                    offset = new Vector3(firstCompare.X1, firstCompare.X2, secondCompare.X3);
                    break;
                default:
                    // Only Center and SidesCenterOnReferencePlane are supported for 3D origins.
                    throw new NotSupportedException();
            }

            abs.Abs();

            return abs;
        }

        public static void NodesToTranslate<V>(this System.Collections.Generic.IList<LorsaRa.Modelling.Scene.Nodes.ISceneNode<V>> selectedNodes,
            System.Collections.Generic.IList<LorsaRa.Modelling.Scene.Nodes.ISceneNode<V>> nodesToTranslate)
            where V : struct, IVector<V, double>
        {
            // A node is added only when none of its ancestors is also selected, so a subtree is
            // not moved twice through both parent and child.
            for (int i = 0; i < selectedNodes.Count; i++)
            {
                var parent = selectedNodes[i].Parent;

                bool parentIsInList = false;

                if (!parent.IsNull())
                {
                    foreach (var node in parent.WithParents())
                    {
                        if (selectedNodes.Contains(node))
                        {
                            parentIsInList = true;
                            break;
                        }
                    }
                }

                if (!parentIsInList)
                {
                    nodesToTranslate.Add(selectedNodes[i]);
                }
            }
        }

        public static bool IsFactoryManipulationNode<V>(this LorsaRa.Modelling.Scene.Nodes.ISceneNode<V> sceneNode)
            where V : struct, IVector<V, double>
        {
#pragma warning disable 660

            // A node is a factory manipulation node when it has a value for the factory property.
            return sceneNode.DP.Value<object>(SceneNodeFactory<V>.SceneNodeFactoryProperty) != null;
#pragma warning restore 660
        }

        public static bool UpdateManipulationNodes(ITransformation<Vector3, double> globalTransformation,
            List<LorsaRa.Modelling.Scene.Nodes.ISceneNode<Vector3>> manipulationNodes,
            IList<Vector3> transformedCorners)
        {
            // Some corners can be missing.
            if (transformedCorners.Count != manipulationNodes.Count)
            {
                return false;
            }

            if (globalTransformation == null)
            {
                for (int i = 0; i < transformedCorners.Count; i++)
                {
                    manipulationNodes[i].Transformation =
                        MatrixD3.Translation(transformedCorners[i]);
                }
            }
            else
            {
                for (int i = 0; i < transformedCorners.Count; i++)
                {
                    // The corner translation is prepended to the global transformation, so the
                    // corner is positioned in the parent space.
                    manipulationNodes[i].Transformation =
                        globalTransformation.Prepend(MatrixD3.Translation(transformedCorners[i]));
                }
            }

            return true;
        }

        /// <summary>
        /// Updates location of manipulation nodes.
        /// </summary>
        /// <param name="globalTransformation">Global transformation.</param>
        /// <param name="manipulationNodes">Manipulation nodes.</param>
        /// <param name="transformedCorners">Manipulation node location.</param>
        /// <returns>True if locations were updated; false if not.</returns>
        public static bool UpdateManipulationNodes(ITransformation<Vector2, double> globalTransformation,
            List<LorsaRa.Modelling.Scene.Nodes.ISceneNode<Vector2>> manipulationNodes, IList<Vector2> transformedCorners)
        {
            // Some corners can be missing.
            if (transformedCorners.Count == 0 || transformedCorners.Count != manipulationNodes.Count)
            {
                return false;
            }

            if (globalTransformation == null)
            {
                for (int i = 0; i < transformedCorners.Count; i++)
                {
                    manipulationNodes[i].Transformation =
                        MatrixD2.Translation(transformedCorners[i]);
                }
            }
            else
            {
                for (int i = 0; i < transformedCorners.Count; i++)
                {
                    manipulationNodes[i].Transformation =
                        globalTransformation.Prepend(
                        MatrixD2.Translation(transformedCorners[i]));
                }
            }

            return true;
        }

        internal static Vector2 GetSizeWidthHeight(
            EditorData<Vector3> editorData,
            ITransformation<Vector3, double> transformation,
            Vector3 first,
            Vector3 second,
            out Vector3 diagonal,
            out bool sizeFromPointsIsZero)
        {
            var inverseTransformation = transformation.Inverse;
            var secondCompare = inverseTransformation.TransformPoint(second);
            var firstCompare = inverseTransformation.TransformPoint(first);

            // Points are measured in the shape's local space, so width and height follow the
            // shape's axes rather than world axes.
            var abs = (secondCompare - firstCompare).X12;

            sizeFromPointsIsZero = abs.IsZero;

            if (editorData.IsWidthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    // A fixed size keeps the drag sign so the shape grows in the drawn direction,
                    // and only the magnitude is replaced.
                    abs.X1 = System.Math.Sign(abs.X1) * editorData.Width;
                }
                else
                {
                    abs.X1 = editorData.Width;
                }
            }
            if (editorData.IsHeightFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    abs.X2 = System.Math.Sign(abs.X2) * editorData.Height;
                }
                else
                {
                    abs.X2 = editorData.Height;
                }
            }

            // The signed local diagonal is mapped back to world space, and the size returned is
            // its absolute value.
            diagonal = new Vector3(abs, 0.0);
            transformation.TransformVector(ref diagonal);
            abs.Abs();
            return abs;
        }

        public static Vector2 GetSizeWidthDepth(
            EditorData<Vector3> editorData,
            ITransformation<Vector3, double> transformation,
            Vector3 first,
            Vector3 second,
            out Vector3 diagonal,
            out bool sizeFromPointsIsZero)
        {
            var inverseTransformation = transformation.Inverse;
            var secondCompare = inverseTransformation.TransformPoint(second);
            var firstCompare = inverseTransformation.TransformPoint(first);

            // The width-depth variant takes X and Z, so X2 of abs holds the depth.
            var abs = (secondCompare - firstCompare).X13;

            sizeFromPointsIsZero = abs.IsZero;

            if (editorData.IsWidthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    abs.X1 = System.Math.Sign(abs.X1) * editorData.Width;
                }
                else
                {
                    abs.X1 = editorData.Width;
                }
            }
            if (editorData.IsDepthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    abs.X2 = System.Math.Sign(abs.X2) * editorData.Depth;
                }
                else
                {
                    abs.X2 = editorData.Depth;
                }
            }

            diagonal = new Vector3(abs.X1, 0.0, abs.X2);
            transformation.TransformVector(ref diagonal);
            abs.Abs();
            return abs;
        }

        public static Vector2 GetWidthAndDepth(
            EditorData<Vector3> editorData, 
            Vector3 planeNormal,
            Vector3 first,
            ref Vector3 second,
            ref Vector3 third,
            out MatrixD3 resultTransformation)
        {
            // Points are moved into a space where the creation plane is the XZ plane, so width
            // runs along the in-plane difference and the angle is measured against E1.
            var transformationToSizeCalculationSpace = CreateTransformationFromPlaneNormal(planeNormal);
            var transformationFromSizeCalculationSpace = transformationToSizeCalculationSpace.Inverse;

            var firstCompare = transformationFromSizeCalculationSpace.TransformPoint(first);
            var secondCompare = transformationFromSizeCalculationSpace.TransformPoint(second);
            var thirdCompare = transformationFromSizeCalculationSpace.TransformPoint(third);

            var dif = secondCompare - firstCompare;
            var sub = thirdCompare - secondCompare;
            var fromFirstToSecond = second - first;

            var normal = planeNormal.CrossProduct(fromFirstToSecond);

            var width = dif.Norm;
            var closestPoint = LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPoint(third, second, normal,
                Math.LinearAlgebra.Geometry.LineTypes.Segment);
            var depth = second.Distance(closestPoint);
            // Fixed sizes fall back to their unsigned value only when both the width and the depth
            // from the points are zero; Math.Sign(0) would otherwise give zero.
            bool sizeFromPointsIsZero = width == 0.0 && depth == 0.0;

            // Depth is clamped to 0.001 when it is below 1e-12, so depth is never zero for later
            // division.
            if (depth < 1e-12)
            {
                // That should have minimal affect on user interface.
                // Avoid division by zero later. We can define nicer now.
                depth = 0.001;
            }

            if (editorData.IsWidthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    width = System.Math.Sign(width) * editorData.Width;
                }
                else
                {
                    width = editorData.Width;
                }

                // The fixed width is applied along the picked direction, so the sign of the
                // first-to-second direction is kept and only the length changes.
                second = first + fromFirstToSecond.Normalized * width;
            }
            if (editorData.IsDepthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    depth = System.Math.Sign(depth) * editorData.Depth;
                }
                else
                {
                    depth = editorData.Depth;
                }

                third = second + normal.Normalized * depth;
            }

            var result = new Vector2(width, depth);

            double angle = 0.0;
            bool flipConvertToLines = false;
            if (!dif.IsZero)
            {
                angle = Math.LinearAlgebra.Helper.Angle(dif, LorsaRa.Math.LinearAlgebra.Vector3.E1);
                if (!sub.IsZero)
                {
                    // A negative Y component of dif x sub means the third point lies on the other
                    // side of the width line; the angle is shifted by pi and the origin moves to
                    // the second point.
                    if (dif.CrossProduct(sub).X2 < 0.0)
                    {
                        angle -= System.Math.PI;
                        flipConvertToLines = true;
                    }
                }
                // Angle returns an unsigned value, so the sign comes from the Z component of dif.
                if (dif.DotProduct(LorsaRa.Math.LinearAlgebra.Vector3.E3) < 0.0)
                {
                    angle *= -1.0;
                }
            }

            var location = firstCompare;
            transformationToSizeCalculationSpace.TransformVector(ref location);

            if (flipConvertToLines)
            {
                // When width becomes negative we must flip location of the node like below in case
                // of positive width. Otherwise it will be offset. Remember that first and second
                // cannot transform like third. Then its just a simple creation of
                // transformation with transformation to size calculation space and after that you
                // can fix rotation and translation by using found rotation angle and the origin
                // of the box which is being created.

                location = secondCompare;
                transformationToSizeCalculationSpace.TransformVector(ref location);
            }

            resultTransformation = transformationToSizeCalculationSpace;
            // The rotation is about the transformed E2, which is the plane normal, by the negated
            // angle, and then the frame is moved to the chosen corner.
            resultTransformation.Rotate(transformationToSizeCalculationSpace.TransformVector(
                Math.LinearAlgebra.Vector3.E2), -angle);
            resultTransformation.Translate(location);

            return result;
        }

        /// <summary>
        /// Calculates width and depth of a shape being created on plane with given normal and the transformation
        /// which places the shape with its origin in the center.
        /// Additionally second and third arguments are adjusted when width or depth is fixed.
        /// </summary>
        /// <param name="editorData">Current editor data.</param>
        /// <param name="planeNormal">Normal of plane which 2D shapes like rectangle and ellipse are being created on.</param>
        /// <param name="first">First point which must be exactly on plane with given normal.</param>
        /// <param name="second">Possibly second defining point which must be exactly on plane with given normal.</param>
        /// <param name="third">Possibly third defining point which can be anywhere in the space.</param>
        /// <param name="resultTransformation">Resulting transformation of the shape.</param>
        /// <returns>Width and depth.</returns>
        public static Vector2 GetWidthAndDepthWithOriginInCenter(
            EditorData<Vector3> editorData,
            Vector3 planeNormal,
            Vector3 first,
            ref Vector3 second,
            ref Vector3 third,
            out MatrixD3 resultTransformation)
        {
            var transformationToSizeCalculationSpace = CreateTransformationFromPlaneNormal(planeNormal);
            var transformationFromSizeCalculationSpace = transformationToSizeCalculationSpace.Inverse;

            var firstCompare = transformationFromSizeCalculationSpace.TransformPoint(first);

            // This is the only one which needs to be transformed accurately.
            var dif = transformationFromSizeCalculationSpace.TransformPoint(second) - firstCompare;

            var fromFirstToSecond = second - first;

            // Coincident first and second points fall back to the E1 direction, so the normal and
            // angle below stay defined.
            if (fromFirstToSecond.IsZero)
            {
                fromFirstToSecond = dif = LorsaRa.Math.LinearAlgebra.Vector3.E1;
            }

            var normal = planeNormal.CrossProduct(fromFirstToSecond);

            var width = dif.Norm;
            var originalThird = third;
            var closestPoint = LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPoint(third, second, normal,
                LorsaRa.Math.LinearAlgebra.Geometry.LineTypes.Segment);
            var depth = second.Distance(closestPoint);
            bool sizeFromPointsIsZero = width == 0.0 && depth == 0.0;

            if (depth < 1e-12)
            {
                // Although zero depth can be avoided when EditorData fixes width or depth, it is
                // still possible. That should have minimal affect on user interface.
                // Avoid division by zero later. We can define nicer now.
                depth = 0.001;
            }

            if (editorData.IsWidthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    width = System.Math.Sign(width) * editorData.Width;
                }
                else
                {
                    width = editorData.Width;
                }

                second = first + fromFirstToSecond.Normalized * width;
            }
            if (editorData.IsDepthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    depth = System.Math.Sign(depth) * editorData.Depth;
                }
                else
                {
                    depth = editorData.Depth;
                }

                third = second + normal.Normalized * depth;
            }

            var result = new Vector2(width, depth);

            double angle = 0.0;

            // The angle stays zero when dif already points along E1, which avoids computing the
            // angle of two equal directions.
            if (!dif.IsZero && dif.Normalized != LorsaRa.Math.LinearAlgebra.Vector3.E1)
            {
                angle = Math.LinearAlgebra.Helper.Angle(dif, LorsaRa.Math.LinearAlgebra.Vector3.E1);
                if (dif.CrossProduct(LorsaRa.Math.LinearAlgebra.Vector3.E1).DotProduct(LorsaRa.Math.LinearAlgebra.Vector3.E2) < 0.0)
                {
                    angle *= -1.0;
                }
            }

            var offsetXAxis = originalThird - second;
            // The origin lies halfway along the width edge; the half-depth shift below then
            // centres it in depth as well.
            var locationToCreationPlane = firstCompare + dif.Normalized * width / 2.0;

            transformationToSizeCalculationSpace.TransformVector(ref locationToCreationPlane);

            // The half-depth shift is applied only when both the normal and the third-point offset
            // are non-zero; otherwise the origin stays on the width edge.
            if (!normal.IsZero && !offsetXAxis.IsZero)
            {
                if (normal.DotProduct(offsetXAxis) > 0.0)
                {
                    // Next command is important. Because origin of the box will be in center also in
                    // height, we must apply some offset so that the box is offseted towards the
                    // way how user created the box.

                    locationToCreationPlane += normal.Normalized * (depth * 0.5);
                }
                else
                {
                    // This is opposite case to user creating the box. Best example is to select
                    // XOY permutation for creating the box in XOY plane. First corner is visually
                    // in left bottom and less in X and Y. Second corner is visually less in X but
                    // bigger in Y. This offsets the box towards same X and bigger Y to the second
                    // corner, which is wrong visually.

                    locationToCreationPlane -= normal.Normalized * (depth * 0.5);
                }
            }

            resultTransformation = transformationToSizeCalculationSpace;
            resultTransformation.Rotate(transformationToSizeCalculationSpace.TransformVector(
                Math.LinearAlgebra.Vector3.E2), -angle);
            resultTransformation.Translate(locationToCreationPlane);

            return result;
        }

        /// <summary>
        /// Doesnt change first. Second and third can be modified if width and height is fixed.
        /// We work in three-dimensional space because planeNormal is three-dimensional.
        /// </summary>
        public static Vector2 GetRectangleWidthAndHeight(
            EditorData<Vector3> editorData,
            Vector3 planeNormal,
            Vector3 first,
            ref Vector3 second,
            ref Vector3 third,
            out MatrixD3 resultTransformation)
        {
            // A zero plane normal falls back to E2, so the plane frame below can always be built.
            if (planeNormal.IsZero)
            {
                planeNormal = LorsaRa.Math.LinearAlgebra.Vector3.E2;
            }

            var transformationToSizeCalculationSpace = CreateTransformationFromPlaneNormal(planeNormal);
            var transformationFromSizeCalculationSpace = transformationToSizeCalculationSpace.Inverse;

            var firstCompare = transformationFromSizeCalculationSpace.TransformPoint(first);
            var dif = transformationFromSizeCalculationSpace.TransformPoint(second) - firstCompare;

            // A zero in-plane difference is replaced by E1, so Normalized and the angle remain
            // defined; width then becomes 1.
            if (dif.IsZero)
            {
                dif = LorsaRa.Math.LinearAlgebra.Vector3.E1;
            }

            var fromFirstToSecond = second - first;

            if (fromFirstToSecond.IsZero)
            {
                fromFirstToSecond = LorsaRa.Math.LinearAlgebra.Vector3.E1;
            }

            var normal = planeNormal.CrossProduct(fromFirstToSecond);

            var width = dif.Norm;
            var originalThird = third;
            var closestPoint = LorsaRa.Math.LinearAlgebra.Geometry.Helper.LineClosestPoint(third, second, normal, LorsaRa.Math.LinearAlgebra.Geometry.LineTypes.Segment);
            var heightHereIsDepth = second.Distance(closestPoint);
            bool sizeFromPointsIsZero = width == 0.0 && heightHereIsDepth == 0.0;

            if (heightHereIsDepth < 1e-12)
            {
                // That should have minimal affect on user interface.
                // Avoid division by zero later. We can define nicer now.
                heightHereIsDepth = 0.001;
            }

            if (editorData.IsWidthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    width = System.Math.Sign(width) * editorData.Width;
                }
                else
                {
                    width = editorData.Width;
                }

                second = first + fromFirstToSecond.Normalized * width;
            }
            if (editorData.IsHeightFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    heightHereIsDepth = System.Math.Sign(heightHereIsDepth) * editorData.Height;
                }
                else
                {
                    // When height is fixed but both picked sizes are zero, this branch takes
                    // editorData.Depth rather than editorData.Height, so the fallback differs from
                    // the non-zero branch above it.
                    heightHereIsDepth = editorData.Depth;
                }

                third = second + normal.Normalized * heightHereIsDepth;
            }

            var result = new Vector2(width, heightHereIsDepth);

            double angle = 0.0;

            if (dif.Normalized != LorsaRa.Math.LinearAlgebra.Vector3.E1)
            {
                angle = Math.LinearAlgebra.Helper.Angle(dif, LorsaRa.Math.LinearAlgebra.Vector3.E1);
                if (dif.CrossProduct(LorsaRa.Math.LinearAlgebra.Vector3.E1).DotProduct(LorsaRa.Math.LinearAlgebra.Vector3.E2) < 0.0)
                {
                    angle *= -1.0;
                }
            }

            var offsetXAxis = originalThird - second;
            var locationToCreationPlane = firstCompare + dif.Normalized * width / 2.0;

            transformationToSizeCalculationSpace.TransformVector(ref locationToCreationPlane);

            // The sign of this dot product tells which side of the width edge the third point was
            // picked on, and the centre is moved half the height towards that side.
            if (normal.DotProduct(offsetXAxis) > 0.0)
            {
                // Next command is important. Because origin of the rectangle will be in center
                // also in depth, we must apply some offset so that the rectangle is offseted
                // towards the way how user created the rectangle.

                locationToCreationPlane += normal.Normalized * (heightHereIsDepth * 0.5);
            }
            else
            {
                // This is opposite case to user creating the rectangle. Best example is to select
                // XOY permutation for creating the rectangle in XOY plane. First corner is visually
                // in left bottom and less in X and Y. Second corner is visually less in X but
                // bigger in Y. This offsets the rectangle towards same X and bigger Y to the second
                // corner, which is wrong visually.

                locationToCreationPlane -= normal.Normalized * (heightHereIsDepth * 0.5);
            }

            // Unlike the other helpers, the rectangle frame maps E3 onto the plane normal, so the
            // in-plane rotation is about the transformed E3.
            resultTransformation = MatrixD3.Rotation(LorsaRa.Math.LinearAlgebra.Vector3.E3, planeNormal);
            resultTransformation.Rotate(resultTransformation.TransformVector(LorsaRa.Math.LinearAlgebra.Vector3.E3), -angle);
            resultTransformation.Translate(locationToCreationPlane);

            return result;
        }

        internal static Vector2 GetSize(
            EditorData<Vector2> editorData,
            Vector2 first,
            Vector2 second,
            out Vector2 diagonal,
            out bool sizeFromPointsIsZero)
        {
            var abs = second - first;

            sizeFromPointsIsZero = abs.IsZero;

            if (editorData.IsWidthFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    abs.X1 = System.Math.Sign(abs.X1) * editorData.Width;
                }
                else
                {
                    abs.X1 = editorData.Width;
                }
            }
            if (editorData.IsHeightFixed)
            {
                if (!sizeFromPointsIsZero)
                {
                    abs.X2 = System.Math.Sign(abs.X2) * editorData.Height;
                }
                else
                {
                    abs.X2 = editorData.Height;
                }
            }

            diagonal = abs;
            abs.Abs();
            return abs;
        }

        public static Vector2 GetEllipseHalfSize(
            EditorData<Vector2> editorData,
            Vector2 center,
            Vector2 ellipsePoint)
        {
            var diagonal = ellipsePoint - center;

            if (editorData.IsRadiusFixed)
            {
                // A fixed radius replaces only the X component; the height still comes from the
                // picked point.
                diagonal.X1 = editorData.Radius; // This is the only rule for width.
            }

            var diagonalForEllipseSize = diagonal;

            diagonal.Abs();

            diagonal = EnsureEllipseSize(diagonal, diagonalForEllipseSize);

            return diagonal;
        }

        public static Vector2 GetEllipseHalfSize(
            EditorData<Vector3> editorData,
            ITransformation<Vector3, double> transformation,
            Vector3 center,
            Vector3 ellipsePoint)
        {
            var transformationInverse = transformation.Inverse;

            var ellipsePointCompare = transformationInverse.TransformPoint(ellipsePoint);
            var centerCompare = transformationInverse.TransformPoint(center);

            var diagonal = (ellipsePointCompare - centerCompare).X12;

            if (editorData.IsRadiusFixed)
            {
                diagonal.X1 = editorData.Radius; //this is the only rule for width
            }

            // The signed diagonal is kept apart from the absolute value, because EnsureEllipseSize
            // needs its direction for the angle.
            var diagonalForEllipseSize = new Vector3(diagonal, 0.0);

            diagonal.Abs();

            return EnsureEllipseSize(diagonal, diagonalForEllipseSize.X12);
        }

        public static void RayFromCursorToWorld(this ISceneViewerHost<Vector3> sceneViewer,
            out Vector3 start, out Vector3 direction)
        {
            RayFromViewportToWorld(sceneViewer.CurrentRenderWindow.SceneViewer.ViewportToWorld, sceneViewer.CursorPositionOnViewport, out start, out direction);
        }

        /// <summary>
        /// Creates new viewport to world transformation that has defined radius around cursor position where view area is defined.
        /// </summary>
        /// <param name="radius">Distance from cursor on screen to four edges of the view (or another point of view).</param>
        /// <param name="frustum">View frustum being created and updated.</param>
        public static void SetupFrustum(
            ITransformation<Vector3, double> viewportToWorld, Vector2 cursorPositionOnViewport,
            double radius, ref LorsaRa.Math.LinearAlgebra.Geometry.D3.Frustum frustum)
        {
            var barycenter = new Vector3(cursorPositionOnViewport, 0.0);
            var compare = new[]
            {
                barycenter + new Vector3(-radius, radius, 0.0),
                barycenter + new Vector3(radius, radius, 0.0),
                barycenter + new Vector3(radius, -radius, 0.0),
                barycenter + new Vector3(-radius, -radius, 0.0)
            };

            if (viewportToWorld != null)
            {
                viewportToWorld.TransformPoints(compare);
            }

            // The point at depth -1.0 becomes the frustum apex, while the four corners are taken
            // at depth 0.0; like the corners, it stays untransformed when viewportToWorld is null.
            barycenter = viewportToWorld != null
                ? viewportToWorld.TransformPoint(new Vector3(cursorPositionOnViewport, -1.0))
                : new Vector3(cursorPositionOnViewport, -1.0);

            LorsaRa.Math.LinearAlgebra.Geometry.D3.Frustum.SetupFrustum(
                ref frustum, barycenter, compare);
        }

        /// <summary>
        /// Tries to guess plane by points first and second.
        /// </summary>
        /// <param name="first">First point.</param>
        /// <param name="second">Second point.</param>
        /// <param name="planeNormal">Some default defined plane normal.</param>
        /// <param name="plane">Resulting plane is setup by using this argument.</param>
        public static void TryGuessPlane(Vector3 first, Vector3 second, Vector3 planeNormal, ref LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane plane)
        {
            var dif = second - first;

            if (dif.IsZero)
            {
                return;
            }
            
            // If the picked direction is perpendicular to the default normal, it already lies in
            // the default plane, so that plane is used first.
            var angle = Math.LinearAlgebra.Helper.AngleNormalized(dif.Normalized, planeNormal);

            // Default plane normal has higher priority.
            if (DoubleHelper.Equal(angle, System.Math.PI / 2.0, 1e-12) ||
                DoubleHelper.Equal(angle, -System.Math.PI / 2.0, 1e-12))
            {
                if (plane == null)
                {
                    plane = new LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane(first, planeNormal);
                }
                else
                {
                    plane.SetupFrom(first, planeNormal, true);
                }

                return;
            }

            // E1.
            if (DoubleHelper.Equal(dif.X1, 0.0, 1e-12))
            {
                if (plane == null)
                {
                    plane = new LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane(first, LorsaRa.Math.LinearAlgebra.Vector3.E1);
                }
                else
                {
                    plane.SetupFrom(first, LorsaRa.Math.LinearAlgebra.Vector3.E1, true);
                }
            }

            // E2.
            else if (DoubleHelper.Equal(dif.X2, 0.0, 1e-12))
            {
                if (plane == null)
                {
                    plane = new LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane(first, LorsaRa.Math.LinearAlgebra.Vector3.E2);
                }
                else
                {
                    plane.SetupFrom(first, LorsaRa.Math.LinearAlgebra.Vector3.E2, true);
                }
            }

            // E3.
            else if (DoubleHelper.Equal(dif.X3, 0.0, 1e-12))
            {
                if (plane == null)
                {
                    plane = new LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane(first, LorsaRa.Math.LinearAlgebra.Vector3.E3);
                }
                else
                {
                    plane.SetupFrom(first, LorsaRa.Math.LinearAlgebra.Vector3.E3, true);
                }
            }
        }

        public static MatrixD3 CreateTransformationFromPlaneNormal(Vector3 planeNormal)
        {
            const double cZeroThreshold = 1e-12;
            // Size calculation space maps E2 onto the plane normal, so the plane's in-plane
            // coordinates are X1 and X3.
            var transformation = MatrixD3.Rotation(LorsaRa.Math.LinearAlgebra.Vector3.E2, planeNormal);
            var r1 = new LorsaRa.Math.LinearAlgebra.Vector3(transformation.R1.X1, transformation.R1.X2, transformation.R1.X3);
            var maxAbsCompIndex = r1.AbsMaxComponentIndex;

            // When the rotated first row is close to a world axis, the frame is turned about the
            // plane normal so that its in-plane axes point in a consistent positive direction.
            if (r1.IsAxisAligned(1e-06))
            {
                //Rotate 180 degrees about the third transformed axis - To make it always positive direction.
                if (maxAbsCompIndex == 0)
                {
                    if (new LorsaRa.Math.LinearAlgebra.Vector3(transformation.R3.X1, transformation.R3.X2, transformation.R3.X3).AbsMaxComponentIndex == 1)
                    {
                        if (transformation.R3.X2 > 0.0)
                        {
                            transformation.Rotate(planeNormal, System.Math.PI);
                        }
                    }
                    else if (r1.X1 < 0.0)
                    {
                        transformation.Rotate(planeNormal, System.Math.PI);
                    }
                }
                //Rotate 90 degrees about the third transformed axis - To make it always positive direction.
                else if (maxAbsCompIndex == 1)
                {
                    if (r1.X2 < 0.0)
                    {
                        transformation.Rotate(planeNormal, System.Math.PI / 2.0);
                    }
                    else
                    {
                        transformation.Rotate(planeNormal, -System.Math.PI / 2.0);
                    }
                }
            }

            // Plane normal lies in XOZ plane.
            if (DoubleHelper.Equal(planeNormal.X2, 0.0, cZeroThreshold))
            {
                var axis = transformation.TransformVector(LorsaRa.Math.LinearAlgebra.Vector3.E1);
                var axisCopy = axis;
                axisCopy.X2 = 0.0;

                // Rotation is skipped when the projected axis is zero (the axis is parallel to Y)
                // or already equal to the original axis.
                if (!axisCopy.IsZero && !axisCopy.VectorEqual(axis, cZeroThreshold))
                {
                    transformation.Append(MatrixD3.Rotation(axis, axisCopy));
                }
            }

            return transformation;
        }

        public static void RemoveHeightExtrusionWorkingPlane(this SceneNodeFactory<Vector3> sceneNodeFactory)
        {
            var editorHost = sceneNodeFactory.Observable as ISceneEditorHost<Vector3>;
            
            // The snapper settings are restored only when the temporary plane was actually
            // removed, keeping each pop paired with the push made in
            // PrepareHeightExtrusionWorkingPlane.
            if (editorHost.ModellingHelper.RemoveTemporaryWokringPlane(sceneNodeFactory))
            {
                var snapper = (sceneNodeFactory.Observable.Observers.OfType<Modelling.Scene.D3.Snapper>()).FirstOrDefault();

                if (snapper != null)
                {
                    var typeName = sceneNodeFactory.GetType().Name;

                    // Keys are built from the factory's runtime type name, so they must match the
                    // keys pushed in PrepareHeightExtrusionWorkingPlane exactly.
                    snapper.Settings.HitTestSceneNodes = editorHost.ModellingHelper.PopValue<Boolean>(typeName + ".HitTestSceneNodes");
                    snapper.Settings.SnapToWorkingPlane = editorHost.ModellingHelper.PopValue<Boolean>(typeName + ".SnapToWorkingPlane");
                }
            }
        }

        public static void PrepareHeightExtrusionWorkingPlane(this SceneNodeFactory<Vector3> sceneNodeFactory, Vector3 origin, Vector3 normal)
        {
            var editorHost = sceneNodeFactory.Observable as ISceneEditorHost<Vector3>;

            var matrixD3View = editorHost.CurrentRenderWindow?.SceneViewer?.Camera?.View;

            // The normal is judged in view space, so a direction pointing almost straight at the
            // camera can be swapped for one that is visible on screen.
            normal = EnsureWorkingPlaneNormal(normal, matrixD3View.ToMatrixD3());

            var lineWorkingPlane = CreateLineWorkingPlane(origin, normal, sceneNodeFactory.EditedNode);

            editorHost.ModellingHelper.SetTemporaryWorkingPlane(lineWorkingPlane, sceneNodeFactory);

            var snapper = (sceneNodeFactory.Observable.Observers.OfType<Modelling.Scene.D3.Snapper>()).FirstOrDefault();

            if (snapper != null)
            {
                var typeName = sceneNodeFactory.GetType().Name;

                // The current snapper settings are saved under type-specific keys before being
                // overridden, so RemoveHeightExtrusionWorkingPlane can pop them back afterwards.
                editorHost.ModellingHelper.PushValue(typeName + ".HitTestSceneNodes", snapper.Settings.HitTestSceneNodes);
                editorHost.ModellingHelper.PushValue(typeName + ".SnapToWorkingPlane", snapper.Settings.SnapToWorkingPlane);

                // While extruding, snapping goes only to the temporary line plane and scene nodes
                // are not hit-tested, so the cursor follows the extrusion ray.
                snapper.Settings.SnapToWorkingPlane = true;
                snapper.Settings.HitTestSceneNodes = false;
            }
        }

        public static Nodes.D3.WorkingPlane CreateLineWorkingPlane(Vector3 origin, Vector3 normal, Nodes.ISceneNode<Vector3> editedNode)
        {
            // The temporary plane is a ray from origin along normal, so extrusion snapping happens
            // only on one side.
            var newLineWorkingPlane = new Nodes.D3.WorkingPlane(new LorsaRa.Modelling.WorkingPlane.D3.Line(origin, normal, LorsaRa.Math.LinearAlgebra.Geometry.LineTypes.Ray));

            // A working plane placed under a parented node takes the parent's global
            // transformation, so the origin and normal are read in parent space.
            if (editedNode != null && editedNode.Parent != null && editedNode.Parent.GlobalTransformation != null)
            {
                newLineWorkingPlane.Transformation = editedNode.Parent.GlobalTransformation;
            }

            return newLineWorkingPlane;
        }

        /// <summary>
        /// According to scene minimal yellow snapping will first snap to points in the space which is
        /// allowed and after that it tries to project those points to working plane. This method is called
        /// when working plane intersects with the view plane that is plane to the near plane of the frustum.
        /// That can cause ugly movements of the scene because it is almost impossinle to hit any points
        /// in the space. That problem is fixed by some sort using of this method. When working plane
        /// is defined which intersects with view plane the new plane is constructed for getting
        /// more lfexible manipulations with the extrusion height values. Position of the cursor is directly
        /// returned from factory command. After that it is projected to that plane.
        /// Factory command points show will make possible do some manipulations for currently created node.
        /// </summary>
        /// <param name="sceneNodeFactory">Scene node factory.</param>
        /// <param name="plane">Plane to project.</param>
        public static Vector3 ProjectCursorPositionToPlane(this SceneNodeFactory<Vector3> sceneNodeFactory,
            LorsaRa.Math.LinearAlgebra.Geometry.D3.Plane plane)
        {
            var projectedCurrentPosition = plane.ProjectPointOnPlane(sceneNodeFactory.CursorPositionRelativeToCreatedNode());

            // When height width ratio is kept it is not enough to set here only height because
            // later that ratio will be applied to current width. So both values are set here.
            sceneNodeFactory.EditorData.SetPosition(projectedCurrentPosition);

            return projectedCurrentPosition;
        }
        #endregion
		#region event handlers
		#endregion
        #region nested classes
		#endregion
        #region implementation helper methods
        private static Vector2 EnsureEllipseSize(Vector2 size, Vector2 diagonal)
        {
            // A near-zero half-size copies the other component, so a point picked on an axis still
            // gives a circle rather than a degenerate ellipse.
            if (size.X1 <= 1e-12)
            {
                size.X1 = size.X2;
            }
            else if (size.X2 <= 1e-12)
            {
                size.X2 = size.X1;
            }

            // Each half-size is divided by |cos| or |sin| of the angle to the picked point; for
            // example, a picked point at 45 degrees with size (1, 1) gives about (1.414, 1.414).
            var angle = Math.LinearAlgebra.Helper.Angle(LorsaRa.Math.LinearAlgebra.Vector2.E1, diagonal);
            var cosa = System.Math.Abs(System.Math.Cos(angle));
            var sina = System.Math.Abs(System.Math.Sin(angle));
            if (cosa > 1e-12)
            {
                size.X1 /= System.Math.Abs(cosa);
            }
            if (sina > 1e-12)
            {
                size.X2 /= System.Math.Abs(sina);
            }

            return size;
        }

        private static Vector3 EnsureWorkingPlaneNormal(Vector3 normal, MatrixD3 view)
        {
            var transformedNormal = view.TransformVector(normal);
            transformedNormal = transformedNormal.Normalized;

                    // Default arguments are difficult to see on screen.
                    // It is very likely that the plane normal is not good enough and
            // normal looks bad, so we need to find better default normal here.

            if (System.Math.Abs(transformedNormal.DotProduct(LorsaRa.Math.LinearAlgebra.Vector3.E3)) > 0.95)
            {
                // Plane normal is almost on XOY. Find normal which is easier to see on screen.

                normal = view.C1.X123;
                normal.MakeAxisAligned();
                normal.Normalize();
            }

            return normal;
        }

        #endregion
    }
}
