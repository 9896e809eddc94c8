/*
 * Builds dimension annotations for simple shapes (boxes, cylinders, rectangles, circles, line
 * segments and polygons) as Dimension2Data objects placed around the origin. Each method works out
 * corner or end points from the half extents, then groups the edges that measure the same length
 * into Dimension2Position entries with direction vectors. It sets the text Value by passing the
 * full length to a caller-supplied delegate and copies the tag in. If a transformation is given,
 * it is applied last, after the value has been computed. The shape methods that return sequences
 * are lazy iterators, CylinderDimensionsData can defer to CuboidDimensionsData, and
 * PolygonDimensionsData emits one array-based LineDimensionsData per edge.
 */
using LorsaRa.Math.LinearAlgebra;
using System.Collections.Generic;

namespace LorsaRa.Modelling.Dimensions.D3
{
    /// <summary>
    /// Stateless: each call builds new Dimension2Data objects, so results from separate calls share
    /// no mutable state.
    /// </summary>
    public static class Helper
    {
        #region Methods

        /// <summary>
        /// Yields up to three dimensions, always in the order width, height, depth, and skips each
        /// one whose flag is false. Each carries four positions, one per parallel box edge, so a
        /// consumer can pick an edge. For halfSize (1, 2, 3) the delegate receives 2, 4 and 6. As
        /// an iterator, nothing runs, including valueDelegate, until the result is enumerated.
        /// </summary>
        public static IEnumerable<Dimension2Data<Vector3>> CuboidDimensionsData(Size3 halfSize, System.Func<double, string> valueDelegate, ITransformation<Vector3, double> transformation = null, object tag = null, bool width = true, bool height = true, bool depth = true)
        {
            // The x sign selects left or right, the y sign bottom or top, and positive z is front.
            // The eight corners are computed once and shared by all three dimensions.
            Vector3 leftBottomFront = new Vector3(-halfSize.Width, -halfSize.Height, halfSize.Depth);
            Vector3 rightBottomFront = new Vector3(halfSize.Width, -halfSize.Height, halfSize.Depth);
            Vector3 rightTopFront = new Vector3(halfSize.Width, halfSize.Height, halfSize.Depth);
            Vector3 leftTopFront = new Vector3(-halfSize.Width, halfSize.Height, halfSize.Depth);
            Vector3 leftBottomBack = new Vector3(-halfSize.Width, -halfSize.Height, -halfSize.Depth);
            Vector3 rightBottomBack = new Vector3(halfSize.Width, -halfSize.Height, -halfSize.Depth);
            Vector3 rightTopBack = new Vector3(halfSize.Width, halfSize.Height, -halfSize.Depth);
            Vector3 leftTopBack = new Vector3(-halfSize.Width, halfSize.Height, -halfSize.Depth);

            if (width)
            {
                Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                // The two vectors after the end points are the normals of the two faces meeting at
                // that edge. For the front bottom edge these are +z (front) and -y (bottom), so
                // they point away from the box.
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomFront, rightBottomFront, Vector3.E3, Vector3.E2Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(leftTopFront, rightTopFront, Vector3.E3, Vector3.E2));
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomBack, rightBottomBack, Vector3.E3Negated, Vector3.E2Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(leftTopBack, rightTopBack, Vector3.E3Negated, Vector3.E2));
                // The delegate receives the full width, not the half extent, so halfSize.Width 1.5
                // gives 3.
                dim.Value = valueDelegate(halfSize.Width * 2);
                dim.Tag = tag;

                // The transformation is applied after Value is set, so the text always reflects
                // the untransformed size even if the transformation scales.
                if (transformation != null)
                {
                    dim.Transform(transformation);
                }

                yield return dim;
            }

            if (height)
            {
                Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                // Height edges run along y from bottom to top, and their face normals combine ±x
                // with ±z.
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomFront, leftTopFront, Vector3.E1Negated, Vector3.E3));
                dim.Positions.Add(new Dimension2Position<Vector3>(rightBottomFront, rightTopFront, Vector3.E1, Vector3.E3));
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomBack, leftTopBack, Vector3.E1Negated, Vector3.E3Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(rightBottomBack, rightTopBack, Vector3.E1, Vector3.E3Negated));
                dim.Value = valueDelegate(halfSize.Height * 2);
                dim.Tag = tag;

                if (transformation != null)
                {
                    dim.Transform(transformation);
                }

                yield return dim;
            }

            if (depth)
            {
                Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                // Depth edges run along z from front to back, and their face normals combine ±x
                // with ±y.
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomFront, leftBottomBack, Vector3.E1Negated, Vector3.E2Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(rightBottomFront, rightBottomBack, Vector3.E1, Vector3.E2Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(leftTopFront, leftTopBack, Vector3.E1Negated, Vector3.E2));
                dim.Positions.Add(new Dimension2Position<Vector3>(rightTopFront, rightTopBack, Vector3.E1, Vector3.E2));
                dim.Value = valueDelegate(halfSize.Depth * 2);
                dim.Tag = tag;

                if (transformation != null)
                {
                    dim.Transform(transformation);
                }

                yield return dim;
            }
        }

        /// <summary>
        /// If the width and depth half extents match, the cross-section is treated as round and two
        /// dimensions are yielded: a diameter, then a length along y. For halfSize (0.5, 2, 0.5)
        /// the diameter delegate gets 1 and the length delegate gets 4. Otherwise three cuboid
        /// dimensions are yielded instead.
        /// </summary>
        public static IEnumerable<Dimension2Data<Vector3>> CylinderDimensionsData(Size3 halfSize, System.Func<double, string> lenghtDelegate, System.Func<double, string> diameterDelegate, ITransformation<Vector3, double> transformation = null, object tag = null)
        {
            // Width and depth are compared with DoubleHelper.Equal and a tolerance argument of
            // 1e-15, so only values that agree to that tolerance take the round path.
            if (LorsaRa.Common.DoubleHelper.Equal(halfSize.Width, halfSize.Depth, 1e-15))
            {
                Vector3 leftBottomFront = new Vector3(-halfSize.Width, -halfSize.Height, halfSize.Depth);
                Vector3 rightBottomFront = new Vector3(halfSize.Width, -halfSize.Height, halfSize.Depth);
                Vector3 rightTopFront = new Vector3(halfSize.Width, halfSize.Height, halfSize.Depth);
                Vector3 leftTopFront = new Vector3(-halfSize.Width, halfSize.Height, halfSize.Depth);
                Vector3 leftBottomBack = new Vector3(-halfSize.Width, -halfSize.Height, -halfSize.Depth);
                Vector3 rightBottomBack = new Vector3(halfSize.Width, -halfSize.Height, -halfSize.Depth);
                Vector3 rightTopBack = new Vector3(halfSize.Width, halfSize.Height, -halfSize.Depth);
                Vector3 leftTopBack = new Vector3(-halfSize.Width, halfSize.Height, -halfSize.Depth);

                {
                    Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomFront, rightBottomFront, Vector3.E3, Vector3.E2Negated));
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftTopFront, rightTopFront, Vector3.E3, Vector3.E2));
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomBack, rightBottomBack, Vector3.E3Negated, Vector3.E2Negated));
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftTopBack, rightTopBack, Vector3.E3Negated, Vector3.E2));
                    // The four z-direction edges go into the same dimension as the x-direction
                    // edges, because both span the round cross-section and so both measure the
                    // diameter; this gives eight positions.
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomFront, leftBottomBack, Vector3.E1Negated, Vector3.E2Negated));
                    dim.Positions.Add(new Dimension2Position<Vector3>(rightBottomFront, rightBottomBack, Vector3.E1, Vector3.E2Negated));
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftTopFront, leftTopBack, Vector3.E1Negated, Vector3.E2));
                    dim.Positions.Add(new Dimension2Position<Vector3>(rightTopFront, rightTopBack, Vector3.E1, Vector3.E2));
                    // Width is used for the diameter. Depth was just checked to be equal, so
                    // either would give the same value.
                    dim.Value = diameterDelegate(halfSize.Width * 2);
                    dim.Tag = tag;

                    if (transformation != null)
                    {
                        dim.Transform(transformation);
                    }

                    yield return dim;
                }

                {
                    Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomFront, leftTopFront, Vector3.E1Negated, Vector3.E3));
                    dim.Positions.Add(new Dimension2Position<Vector3>(rightBottomFront, rightTopFront, Vector3.E1, Vector3.E3));
                    dim.Positions.Add(new Dimension2Position<Vector3>(leftBottomBack, leftTopBack, Vector3.E1Negated, Vector3.E3Negated));
                    dim.Positions.Add(new Dimension2Position<Vector3>(rightBottomBack, rightTopBack, Vector3.E1, Vector3.E3Negated));
                    // The y extent is the cylinder length, formatted with lenghtDelegate.
                    dim.Value = lenghtDelegate(halfSize.Height * 2);
                    dim.Tag = tag;

                    if (transformation != null)
                    {
                        dim.Transform(transformation);
                    }

                    yield return dim;
                }
            }
            else
            {
                // In the fallback every flag is true and lenghtDelegate formats all three values,
                // so diameterDelegate is never called on this path.
                foreach (Dimension2Data<Vector3> d in CuboidDimensionsData(halfSize, lenghtDelegate, transformation, tag, true, true, true))
                {
                    yield return d;
                }
            }
        }

        /// <summary>
        /// The rectangle lies in the z = 0 plane. It yields width (bottom and top edges) then
        /// height (left and right edges), and halfSize (3, 1) gives values 6 and 2.
        /// </summary>
        public static IEnumerable<Dimension2Data<Vector3>> RectangleDimensionsData(Size2 halfSize, System.Func<double, string> valueDelegate, ITransformation<Vector3, double> transformation = null, object tag = null)
        {
            Vector3 leftBottom = new Vector3(-halfSize.Width, -halfSize.Height, 0);
            Vector3 rightBottom = new Vector3(halfSize.Width, -halfSize.Height, 0);
            Vector3 rightTop = new Vector3(halfSize.Width, halfSize.Height, 0);
            Vector3 leftTop = new Vector3(-halfSize.Width, halfSize.Height, 0);

            {
                Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                // Positions here take three vectors: +z and -z for both sides of the plane, then
                // the in-plane outward direction, which is -y for the bottom edge.
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottom, rightBottom, Vector3.E3, Vector3.E3Negated, Vector3.E2Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(leftTop, rightTop, Vector3.E3, Vector3.E3Negated, Vector3.E2));
                dim.Value = valueDelegate(halfSize.Width * 2);
                dim.Tag = tag;

                if (transformation != null)
                {
                    dim.Transform(transformation);
                }

                yield return dim;
            }

            {
                Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
                // For the vertical edges the in-plane outward vector comes first (-x on the left
                // edge), followed by +z and -z.
                dim.Positions.Add(new Dimension2Position<Vector3>(leftBottom, leftTop, Vector3.E1Negated, Vector3.E3, Vector3.E3Negated));
                dim.Positions.Add(new Dimension2Position<Vector3>(rightBottom, rightTop, Vector3.E1, Vector3.E3, Vector3.E3Negated));
                dim.Value = valueDelegate(halfSize.Height * 2);
                dim.Tag = tag;

                if (transformation != null)
                {
                    dim.Transform(transformation);
                }

                yield return dim;
            }
        }

        /// <summary>
        /// Unlike the shape iterators, this method runs eagerly and returns one dimension, so
        /// valueDelegate runs at call time. It uses the four sides of the circle's bounding square
        /// at z = 0, and all of them show the diameter, so radius 2.5 gives 5.
        /// </summary>
        public static Dimension2Data<Vector3> CircleDimensionsData(double radius, System.Func<double, string> valueDelegate, ITransformation<Vector3, double> transformation = null, object tag = null)
        {
            Vector3 leftBottom = new Vector3(-radius, -radius, 0);
            Vector3 rightBottom = new Vector3(radius, -radius, 0);
            Vector3 rightTop = new Vector3(radius, radius, 0);
            Vector3 leftTop = new Vector3(-radius, radius, 0);

            Dimension2Data<Vector3> dim = new Dimension2Data<Vector3>();
            dim.Positions.Add(new Dimension2Position<Vector3>(leftBottom, rightBottom, Vector3.E3, Vector3.E3Negated, Vector3.E2Negated));
            dim.Positions.Add(new Dimension2Position<Vector3>(leftTop, rightTop, Vector3.E3, Vector3.E3Negated, Vector3.E2));
            dim.Positions.Add(new Dimension2Position<Vector3>(leftBottom, leftTop, Vector3.E1Negated, Vector3.E3, Vector3.E3Negated));
            dim.Positions.Add(new Dimension2Position<Vector3>(rightBottom, rightTop, Vector3.E1, Vector3.E3, Vector3.E3Negated));
            dim.Value = valueDelegate(radius * 2);
            dim.Tag = tag;

            if (transformation != null)
            {
                dim.Transform(transformation);
            }

            return dim;
        }

        /// <summary>
        /// Derives every direction from the segment itself. It takes a perpendicular of the line,
        /// then rotates by a quarter turn about the line three times in a row, so
        /// outgoingDirection, valueDirection and valueDirection2 each sit 90 degrees further around
        /// the segment. The last three are normalized.
        /// </summary>
        public static Dimension2Data<Vector3> LineDimensionsData(Vector3 start, Vector3 end, System.Func<double, string> valueDelegate, ITransformation<Vector3, double> transformation = null, object tag = null)
        {
            // The line points from end to start, but only its Norm is used for the value. Start
            // (0,0,0) and end (3,4,0) give (-3,-4,0) and a value from 5.
            Vector3 line = start - end;
            Vector3 perpendicular = line.Perpendicular;
            MatrixD3 rotMat = MatrixD3.Rotation(line, System.Math.PI / 2);
            Vector3 outgoingDirection = rotMat.TransformVector(perpendicular).Normalized;
            Vector3 valueDirection = rotMat.TransformVector(outgoingDirection).Normalized;
            Vector3 valueDirection2 = rotMat.TransformVector(valueDirection).Normalized;

            // Points go through TransformPoint and directions through TransformVector. The ref
            // arguments are the method's own local copies of these struct values.
            if (transformation != null)
            {
                transformation.TransformPoint(ref start);
                transformation.TransformPoint(ref end);
                transformation.TransformVector(ref perpendicular);
                transformation.TransformVector(ref outgoingDirection);
                transformation.TransformVector(ref valueDirection);
                transformation.TransformVector(ref valueDirection2);
            }

            // Value uses line, which was computed before the transformation, so it is the
            // untransformed length.
            return new Dimension2Data<Vector3>
            {
                Tag = tag,
                Positions =
                {
                    new Dimension2Position<Vector3>(
                        start,
                        end,
                        perpendicular,
                        outgoingDirection,
                        valueDirection,
                        valueDirection2),
                },
                Value = valueDelegate(line.Norm)
            };
        }

        /// <summary>
        /// Takes the directions from the caller instead of deriving them. The transformation has no
        /// default here but may be null, in which case the points and directions are used as given.
        /// </summary>
        public static Dimension2Data<Vector3> LineDimensionsData(Vector3 start, Vector3 end, Vector3[] outgoingDirections, System.Func<double, string> valueDelegate, ITransformation<Vector3, double> transformation, object tag = null)
        {
            // The length is taken before any transformation, as in the overload above.
            Vector3 line = start - end;

            if (transformation != null)
            {
                transformation.TransformPoint(ref start);
                transformation.TransformPoint(ref end);

                // The directions are passed through the shared LinearAlgebra helper with the same
                // transformation before being stored in the position.
                LorsaRa.Math.LinearAlgebra.Helper.TransformVectors(outgoingDirections, transformation);
            }

            return new Dimension2Data<Vector3>
            {
                Tag = tag,
                Positions =
                {
                    new Dimension2Position<Vector3>(start, end, outgoingDirections),
                },
                Value = valueDelegate(line.Norm)
            };
        }

        /// <summary>
        /// Yields one line dimension per edge and closes the outline, so three points give edges
        /// 0→1, 1→2 and 2→0. An empty list yields nothing.
        /// </summary>
        public static IEnumerable<Dimension2Data<Vector3>> PolygonDimensionsData(IList<Vector3> points, Vector3 normal, System.Func<double, string> valueDelegate, ITransformation<Vector3, double> transformation = null, object tag = null)
        {
            int i = 0;
            while (i < points.Count)
            {
                Vector3 start = points[i];
                // The last point pairs with index 0, which adds the closing edge.
                Vector3 end = points[i + 1 < points.Count ? i + 1 : 0];
                Vector3 pNormal;

                Vector3 line = end - start;
                // The edge vector crossed with the polygon normal gives an in-plane direction.
                // With normal +z and an edge along +x this is (0,-1,0), which points outward for
                // the bottom edge of a counter-clockwise polygon. Which side it points to
                // therefore depends on the winding.
                line = line.CrossProduct(normal);
                pNormal = line.Normalized;

                // A new array is created for each edge, so the transformation applied inside
                // LineDimensionsData to one edge's directions cannot affect another edge.
                yield return LineDimensionsData(start, end, new[] { normal, normal.Negated, pNormal }, valueDelegate, transformation, tag);

                i++;
            }
        }

        #endregion Methods
    }
}
