/*
 * Extension and helper methods for 2D scene nodes, products, materials and bounding boxes, plus a
 * private converter that applies an image appearance inside a resumed transaction.
 * AddPointsInGlobalSpace appends a node's geometry vertices to lists the caller owns and
 * transforms only the newly appended tail into global space. The left and right index searches
 * scan an index polyline from a given position and test each point against one coordinate of a
 * line's start. Several methods walk a parent chain, either product containers or scene node
 * parents, until they find a match or reach null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Actions;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Collections;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Materials;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using CalreLor.Core.Project;

namespace CalreLor.Core
{
    public static partial class Helper
    {
        /// <summary>
        /// Appends vertices to the caller's lists: both ends of a Line, every point of a Polyline,
        /// or every indexed point of each PolylineMesh child. Border lists get only the end points
        /// of each piece. Any other geometry type adds nothing, and existing entries are kept.
        /// </summary>
        public static void AddPointsInGlobalSpace(this IGeometryNode<Vector2> sceneNode, List<Vector2> points, List<Vector2> borderPoints = null)
        {
            ValidationHelper.ValidateNonNullArgument(sceneNode, "sceneNode");
            ValidationHelper.ValidateNonNullArgument(points, "points");
            // Counts are taken before appending so that only the new range is transformed. For
            // example, if points held 3 entries and a 4-point Polyline is added,
            // TransformPoints(t, 3, 4) touches indexes 3 to 6 only.
            var size = points.Count;
            var sizeOfBorder = borderPoints != null ? borderPoints.Count : -1;
            if (sceneNode.Geometry is Line)
            {
                var line = sceneNode.Geometry as Line;
                points.Add(line.Start);
                points.Add(line.End);
                if (borderPoints != null)
                {
                    borderPoints.Add(line.Start);
                    borderPoints.Add(line.End);
                }
            }
            else if (sceneNode.Geometry is Polyline)
            {
                var polyline = sceneNode.Geometry as Polyline;
                points.AddRange(polyline.Points);
                if (borderPoints != null)
                {
                    borderPoints.Add(polyline.Points[0]);
                    borderPoints.Add(polyline.Points[polyline.Points.Count - 1]);
                }
            }
            else if (sceneNode.Geometry is PolylineMesh)
            {
                var mesh = sceneNode.Geometry as PolylineMesh;
                // Each child contributes its own first and last point to the border list, so a
                // mesh with 3 children adds 6 border points.
                foreach (var indexPolyline in mesh.ChildrenIndexes)
                {
                    for (var i = 0; i < indexPolyline.Count; i++)
                        points.Add(mesh.Points[indexPolyline[i]]);
                    if (borderPoints != null)
                    {
                        borderPoints.Add(mesh.Points[indexPolyline[0]]);
                        borderPoints.Add(mesh.Points[indexPolyline[indexPolyline.Count - 1]]);
                    }
                }
            }

            // With no global transformation, the appended points stay in the geometry's local
            // coordinates.
            var t = sceneNode.GlobalTransformation;
            if (t != null)
            {
                points.TransformPoints(t, size, points.Count - size);
                if (borderPoints != null)
                    borderPoints.TransformPoints(t, sizeOfBorder, borderPoints.Count - sizeOfBorder);
            }
        }

        /// <summary>
        /// Returns the position within polyline.Data, not the point index, of the first point from
        /// startIndex on that lies on the left side. It returns -1 if there is none. When the
        /// direction's largest absolute component has index 1, X1 is compared. Otherwise X2 is
        /// compared. The EPS tolerance counts points lying on the line as left: with lineStart.X1 =
        /// 5, a point with X1 = 5 matches.
        /// </summary>
        public static int IndexOfPointOnTheLeft(IList<Vector2> points, IndexPolyline polyline, int startIndex, Vector2 lineStart, Vector2 lineDirection)
        {
            const double EPS = 1e-12;
            for (var i = startIndex; i < polyline.Data.Count; i++)
            {
                var point = points[polyline.Data[i]];
                if (lineDirection.AbsMaxComponentIndex == 1)
                {
                    if (point.X1 <= lineStart.X1 + EPS)
                        return i;
                }
                else
                {
                    if (point.X2 >= lineStart.X2 - EPS)
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the exact negation of the tests in IndexOfPointOnTheLeft, so within one branch
        /// every point satisfies exactly one of the two searches.
        /// </summary>
        public static int IndexOfPointOnTheRight(IList<Vector2> points, IndexPolyline polyline, int startIndex, Vector2 lineStart, Vector2 lineDirection)
        {
            const double EPS = 1e-12;
            for (var i = startIndex; i < polyline.Data.Count; i++)
            {
                var point = points[polyline.Data[i]];
                if (lineDirection.AbsMaxComponentIndex == 1)
                {
                    if (point.X1 > lineStart.X1 + EPS)
                        return i;
                }
                else
                {
                    if (point.X2 < lineStart.X2 - EPS)
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The search starts at the product's container, so the product's own appearances are
        /// ignored. It returns the nearest ancestor that has an appearance tagged with the file
        /// provider for the given view.
        /// </summary>
        public static bool HasParentWithApperances(this Product product, ProjectView projectView, out Product container)
        {
            if (product == null)
            {
                container = null;
                return false;
            }
            var tag = Core.Helper.ProjectViewToFileProvider(projectView);
            product = product.Container;
            while (product != null)
            {
                if (product.Appearances.Any(a => Equals(tag, a.Tag)))
                {
                    container = product;
                    return true;
                }
                product = product.Container;
            }
            container = null;
            return false;
        }

        /// <summary>
        /// Shifts the point by the box's full extent (twice the half size) along one axis, toward
        /// the opposite side of the center. For example, with center X1 = 10, half size X1 = 3 and
        /// point X1 = 13, the result is X1 = 7. A point exactly on the center moves in the positive
        /// direction.
        /// </summary>
        public static Vector2 GetPointOnOppositeSymbolSide(this BoundingBox symbolBV, Vector2 point, bool vertical)
        {
            if (ReferenceEquals(symbolBV, null) || symbolBV.HalfSize.IsZero)
                return point;
            var center = symbolBV.Position;
            if (vertical)
            {
                if (point.X2 > center.X2)
                    return new Vector2(point.X1, point.X2 - symbolBV.HalfSize.X2 * 2d);
                return new Vector2(point.X1, point.X2 + symbolBV.HalfSize.X2 * 2d);
            }
            if (point.X1 > center.X1)
                return new Vector2(point.X1 - symbolBV.HalfSize.X1 * 2d, point.X2);
            return new Vector2(point.X1 + symbolBV.HalfSize.X1 * 2d, point.X2);
        }

        public static void ValidateSchemeProjectView(this ProjectView projectView)
        {
            // Any view other than Scheme or ThreePoleScheme is rejected with an ArgumentException.
            if (projectView != ProjectView.Scheme && projectView != ProjectView.ThreePoleScheme)
                throw new ArgumentException(string.Format("Invalid project view: {0}. Only scheme and three pole scheme are supported.", projectView));
        }

        /// <summary>
        /// Returns the node itself or its nearest ancestor whose Tag is a Product. If none is
        /// found, the loop ends on null and null is returned.
        /// </summary>
        public static ISceneNode<Vector2> FindComponentRootNode(this ISceneNode<Vector2> sceneNode)
        {
            while (sceneNode != null)
            {
                if (sceneNode.Tag is Product)
                    return sceneNode;
                sceneNode = sceneNode.Parent;
            }
            return sceneNode;
        }

        public static bool IsComponent(this Product component)
        {
            return LorsaRa.Common.Collections.Helper.Value<bool>(component, IsComponentProperty);
        }

        /// <summary>
        /// Surface materials report the color of their wire's fill. The result is null when the
        /// fill is not a ColorBrush, the wire is missing, or the material is not one of the four
        /// handled kinds.
        /// </summary>
        public static IColor GetColor(this IMaterial<Vector2> material)
        {
            var curveMaterial = material as CurveMaterial<Vector2>;
            if (curveMaterial != null)
                return (curveMaterial.Fill as ColorBrush)?.Color;
            var surfaceMaterial = material as SurfaceMaterial<Vector2>;
            if (surfaceMaterial != null)
                return (surfaceMaterial.Wire?.Fill as ColorBrush)?.Color;
            var pointMaterial = material as PointMaterial<Vector2>;
            if (pointMaterial != null)
                return (pointMaterial.Fill as ColorBrush)?.Color;
            var textMaterial = material as TextMaterial<Vector2>;
            if (textMaterial != null)
                return textMaterial.Color;
            return null;
        }

        /// <summary>
        /// Adds every node product that PositionPrefixComparer treats as equal to the given
        /// product. The target collection is not cleared, and a product tagged on several nodes is
        /// added once per node.
        /// </summary>
        private static void AddProductsWithUsedNodes(IList<ISceneNode<Vector2>> sceneNodes, Product product, ICollection<Product> products)
        {
            for (var i = 0; i < sceneNodes.Count; i++)
            {
                var nodeProduct = sceneNodes[i].Tag as Product;
                if (!ReferenceEquals(nodeProduct, null) && PositionPrefixComparer.Equals(nodeProduct, product))
                    products.Add(nodeProduct);
            }
        }

        /// <summary>
        /// Names that DataSource cannot resolve are skipped. The count is a double and the loop
        /// runs while i &lt; count, so 2.5 yields 3 copies.
        /// </summary>
        private static void DoAddAccessories(Project.Project project, Product product, Product cabinet, List<Tuple<string, double>> mandatoryAccessories)
        {
            foreach (var accessory in mandatoryAccessories)
            {
                var accessoryProduct = DataSource.Instance.FindProduct(accessory.Item1);
                if (TypeHelper.IsNull(accessoryProduct))
                    continue;
                for (var i = 0; i < accessory.Item2; i++)
                {
                    // Each copy is cloned from the previous iteration's copy, not from the
                    // looked-up product, and then tagged with its owner.
                    accessoryProduct = LorsaRa.Common.Helper.CloneOrDefault<Product>(accessoryProduct, null);
                    accessoryProduct.SetValueFast(MandatoryAccessoryOwnerProperty, product);
                    project.AddProduct(accessoryProduct, cabinet, false);
                }
            }
        }

        /// <summary>
        /// Compares the group against localized resource strings. An unmatched group gets
        /// int.MaxValue so it sorts after the known ones.
        /// </summary>
        private static int GetSortIndexFromName(string group)
        {
            if (group == ResourceValue<string>.GetValue("Group_File"))
                return 1;
            if (group == ResourceValue<string>.GetValue("Group_Edit"))
                return 2;
            if (group == ResourceValue<string>.GetValue("Group_Drawing"))
                return 3;
            if (group == ResourceValue<string>.GetValue("Group_General"))
                return 4;
            return int.MaxValue;
        }

        /// <summary>
        /// Holds everything needed to apply an appearance later. Only the color may be null.
        /// </summary>
        private class AppearanceConverter
        {
            private IColor _color;
            private Project.Project _project;
            private Product _product;
            private ImageAppearance _appearance;
            private Transaction _transaction;

            public AppearanceConverter(Project.Project project, Product product, ImageAppearance appearance, Transaction transaction, IColor color)
            {
                ValidationHelper.ValidateNonNullArgument(project, "project");
                ValidationHelper.ValidateNonNullArgument(product, "product");
                ValidationHelper.ValidateNonNullArgument(appearance, "appearance");
                ValidationHelper.ValidateNonNullArgument(transaction, "transaction");
                _project = project;
                _product = product;
                _appearance = appearance;
                _transaction = transaction;
                _color = color;
            }

            public void Convert(string path, bool result)
            {
                // The conversion and placeholder update run only on success, inside the stored
                // transaction, so they join that transaction rather than starting a new one.
                if (result)
                {
                    using (_project.ActionStack.ResumeTransaction(_transaction))
                    {
                        Helper.ConvertAppearance(_project, _transaction, _product, _appearance, false, false, _color);
                        Core.Helper.SetsProductAndContentPlaceholders(_product);
                    }
                }
                // References are released after every call, whether or not the conversion ran.
                _product = null;
                _appearance = null;
                _transaction = null;
            }
        }
    }
}
