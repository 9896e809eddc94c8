/*
 * Builds dimension annotations for a box, cylinder, rectangle or ellipse centred at the origin,
 * and for a straight segment, then lets a caller merge the positions of several annotations into
 * one. Each shape method takes corner points from a half size and puts the parallel edges of one
 * extent into a single Dimension2Data. Every edge is paired with the outward directions a
 * dimension may be drawn toward, and the full extent (twice the half size) is formatted into text
 * by a caller-supplied delegate. The generators are iterator blocks, so nothing is built and no
 * delegate runs until the sequence is enumerated, and every enumeration builds new objects.
 * SetPositionsFrom folds such a sequence into an existing Dimension2Data.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Collections;
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Dimensions
{
    /// <summary>
    /// Stateless; every method works only from its arguments, so calls may come in any order.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Yields up to three items, in the order width, height, depth, each holding the four box
        /// edges parallel to one axis; a false flag simply skips that item, and with all flags
        /// false the sequence is empty and valueDelegate is never called.
        /// </summary>
        public static IEnumerable<IDimension2Data<Vector3>> CuboidDimensionsData(
            Size3 halfSize,
            Func<double, string> valueDelegate,
            object tag = null,
            bool width = true,
            bool height = true,
            bool depth = true
            )
        {
            // Corners of the box: v1–v4 lie on the +Depth face and v5–v8 on the −Depth face, each
            // quad ordered (−,−), (+,−), (+,+), (−,+) in X and Y. For halfSize (1, 2, 3), v1 is
            // (−1, −2, 3) and v7 is (1, 2, −3).
            Vector3
                v1 = new Vector3(-halfSize.Width, -halfSize.Height, +halfSize.Depth),
                v2 = new Vector3(+halfSize.Width, -halfSize.Height, +halfSize.Depth),
                v3 = new Vector3(+halfSize.Width, +halfSize.Height, +halfSize.Depth),
                v4 = new Vector3(-halfSize.Width, +halfSize.Height, +halfSize.Depth),
                v5 = new Vector3(-halfSize.Width, -halfSize.Height, -halfSize.Depth),
                v6 = new Vector3(+halfSize.Width, -halfSize.Height, -halfSize.Depth),
                v7 = new Vector3(+halfSize.Width, +halfSize.Height, -halfSize.Depth),
                v8 = new Vector3(-halfSize.Width, +halfSize.Height, -halfSize.Depth);

            if (width == true)
            {
                var dimensionData = new Dimension2Data<Vector3>();

                // Each edge carries the outward normals of the two faces that meet at it. Edge
                // v1–v2 lies at y = −Height and z = +Depth, so it gets E3 and −E2; the other three
                // flip the signs to match their faces.
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v2, Vector3.E3, Vector3.E2.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v3, Vector3.E3, Vector3.E2));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v5, v6, Vector3.E3.Negated, Vector3.E2.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v8, v7, Vector3.E3.Negated, Vector3.E2));

                // The delegate receives the full edge length, not the half size; with
                // halfSize.Width 1 it is called with 2. The same tag object is assigned to every
                // item the method yields.
                dimensionData.Value = valueDelegate(halfSize.Width * 2);
                dimensionData.Tag = tag;

                yield return dimensionData;
            }

            if (height == true)
            {
                var dimensionData = new Dimension2Data<Vector3>();

                // Height edges run along Y and take their normals from the X and Z faces; v1–v4
                // sits at x = −Width and z = +Depth, hence −E1 and E3.
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v4, Vector3.E1.Negated, Vector3.E3));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v3, Vector3.E1, Vector3.E3));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v5, v8, Vector3.E1.Negated, Vector3.E3.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v6, v7, Vector3.E1, Vector3.E3.Negated));

                dimensionData.Value = valueDelegate(halfSize.Height * 2);
                dimensionData.Tag = tag;

                yield return dimensionData;
            }

            if (depth == true)
            {
                var dimensionData = new Dimension2Data<Vector3>();

                // Depth edges join the front and back faces along Z and take their normals from
                // the X and Y faces.
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v5, Vector3.E1.Negated, Vector3.E2.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v6, Vector3.E1, Vector3.E2.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v8, Vector3.E1.Negated, Vector3.E2));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v3, v7, Vector3.E1, Vector3.E2));

                dimensionData.Value = valueDelegate(halfSize.Depth * 2);
                dimensionData.Tag = tag;

                yield return dimensionData;
            }
        }

        /// <summary>
        /// Treats Height as the axis and Width × Depth as the cross-section. It yields the height
        /// item last, after either one merged diameter item or separate width and depth items.
        /// Diameter text comes from diameterDelegate; every other extent is formatted by
        /// lenghtDelegate.
        /// </summary>
        public static IEnumerable<IDimension2Data<Vector3>> CylinderDimensionsData(
            Size3 halfSize,
            Func<double, string> lenghtDelegate,
            Func<double, string> diameterDelegate,
            object tag = null,
            bool width = true,
            bool height = true,
            bool depth = true
            )
        {
            Vector3
                v1 = new Vector3(-halfSize.Width, -halfSize.Height, +halfSize.Depth),
                v2 = new Vector3(+halfSize.Width, -halfSize.Height, +halfSize.Depth),
                v3 = new Vector3(+halfSize.Width, +halfSize.Height, +halfSize.Depth),
                v4 = new Vector3(-halfSize.Width, +halfSize.Height, +halfSize.Depth),
                v5 = new Vector3(-halfSize.Width, -halfSize.Height, -halfSize.Depth),
                v6 = new Vector3(+halfSize.Width, -halfSize.Height, -halfSize.Depth),
                v7 = new Vector3(+halfSize.Width, +halfSize.Height, -halfSize.Depth),
                v8 = new Vector3(-halfSize.Width, +halfSize.Height, -halfSize.Depth);

            // The two cross-section half sizes count as equal when they differ by less than the
            // absolute amount 1e-15. For halfSize (0.5, 2, 0.5) this yields one diameter item and
            // one height item instead of three items.
            if (System.Math.Abs(halfSize.Width - halfSize.Depth) < 1e-15)
            {
                // Diameter
                if (width == true || depth == true)
                {
                    // One item gathers all eight cross-section edges (the four along X, then the
                    // four along Z), so a single diameter value can be drawn on any of them; it is
                    // produced when either the width or the depth flag is set.
                    var dimensionData = new Dimension2Data<Vector3>();

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v2, Vector3.E3, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v3, Vector3.E3, Vector3.E2));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v5, v6, Vector3.E3.Negated, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v8, v7, Vector3.E3.Negated, Vector3.E2));

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v5, Vector3.E1.Negated, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v6, Vector3.E1, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v8, Vector3.E1.Negated, Vector3.E2));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v3, v7, Vector3.E1, Vector3.E2));

                    // Width is used as the diameter source; by the check above, Depth differs from
                    // it by less than the tolerance.
                    dimensionData.Value = diameterDelegate(halfSize.Width * 2);
                    dimensionData.Tag = tag;

                    yield return dimensionData;
                }
            }
            else
            {
                // Width
                if (width == true)
                {
                    var dimensionData = new Dimension2Data<Vector3>();

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v2, Vector3.E3, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v3, Vector3.E3, Vector3.E2));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v5, v6, Vector3.E3.Negated, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v8, v7, Vector3.E3.Negated, Vector3.E2));

                    // In the non-round case width and depth are ordinary lengths and go through
                    // lenghtDelegate, not diameterDelegate.
                    dimensionData.Value = lenghtDelegate(halfSize.Width * 2);
                    dimensionData.Tag = tag;

                    yield return dimensionData;
                }

                // Depth
                if (depth == true)
                {
                    var dimensionData = new Dimension2Data<Vector3>();

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v5, Vector3.E1.Negated, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v6, Vector3.E1, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v8, Vector3.E1.Negated, Vector3.E2));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v3, v7, Vector3.E1, Vector3.E2));

                    dimensionData.Value = lenghtDelegate(halfSize.Depth * 2);
                    dimensionData.Tag = tag;

                    yield return dimensionData;
                }
            }

            // Height
            if (height == true)
            {
                // Height does not depend on the round test and is always emitted last when its
                // flag is set.
                var dimensionData = new Dimension2Data<Vector3>();

                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v4, Vector3.E1.Negated, Vector3.E3));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v3, Vector3.E1, Vector3.E3));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v5, v8, Vector3.E1.Negated, Vector3.E3.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v6, v7, Vector3.E1, Vector3.E3.Negated));

                dimensionData.Value = lenghtDelegate(halfSize.Height * 2);
                dimensionData.Tag = tag;

                yield return dimensionData;
            }
        }

        /// <summary>
        /// The rectangle lies in the z = 0 plane with corners v1–v4 ordered as in the box. Each
        /// edge gets three directions: E3 and −E3 for either side of the plane, plus the outward
        /// in-plane normal.
        /// </summary>
        public static IEnumerable<IDimension2Data<Vector3>> RectangleDimensionsData(
            Size2 halfSize,
            Func<double, string> valueDelegate,
            object tag = null,
            bool width = true,
            bool height = true
            )
        {
            Vector3
                v1 = new Vector3(-halfSize.Width, -halfSize.Height, 0),
                v2 = new Vector3(+halfSize.Width, -halfSize.Height, 0),
                v3 = new Vector3(+halfSize.Width, +halfSize.Height, 0),
                v4 = new Vector3(-halfSize.Width, +halfSize.Height, 0);

            if (width == true)
            {
                var dimensionData = new Dimension2Data<Vector3>();

                // The bottom edge v1–v2 (y = −Height) uses −E2 as its in-plane outward direction;
                // the top edge v4–v3 uses E2.
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v2, Vector3.E3, Vector3.E3.Negated, Vector3.E2.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v3, Vector3.E3, Vector3.E3.Negated, Vector3.E2));

                dimensionData.Value = valueDelegate(halfSize.Width * 2);
                dimensionData.Tag = tag;

                yield return dimensionData;
            }

            if (height == true)
            {
                var dimensionData = new Dimension2Data<Vector3>();

                // Side edges use ±E1 as their outward direction, with the two plane-normal
                // directions given in the order E3, −E3.
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v4, Vector3.E1.Negated, Vector3.E3, Vector3.E3.Negated));
                dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v3, Vector3.E1, Vector3.E3, Vector3.E3.Negated));

                dimensionData.Value = valueDelegate(halfSize.Height * 2);
                dimensionData.Tag = tag;

                yield return dimensionData;
            }
        }

        /// <summary>
        /// Places the dimensions on the edges of the ellipse's bounding rectangle, which uses the
        /// same corners and directions as RectangleDimensionsData.
        /// </summary>
        public static IEnumerable<IDimension2Data<Vector3>> EllipseDimensionsData(
            Size2 halfSize,
            Func<double, string> valueDelegate,
            object tag = null,
            bool width = true,
            bool height = true
            )
        {
            Vector3
                v1 = new Vector3(-halfSize.Width, -halfSize.Height, 0),
                v2 = new Vector3(+halfSize.Width, -halfSize.Height, 0),
                v3 = new Vector3(+halfSize.Width, +halfSize.Height, 0),
                v4 = new Vector3(-halfSize.Width, +halfSize.Height, 0);

            // Uses exact equality, unlike the tolerance check in CylinderDimensionsData, so only
            // identical half sizes collapse into a diameter. For halfSize (1, 1) one item with
            // four positions is yielded and valueDelegate gets 2.
            if (halfSize.Width == halfSize.Height)
            {
                // Diameter
                if (width == true || height == true)
                {
                    var dimensionData = new Dimension2Data<Vector3>();

                    // The diameter item holds all four bounding-rectangle edges, the horizontal
                    // pair first, so the circle's diameter can be drawn on any side.
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v2, Vector3.E3, Vector3.E3.Negated, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v3, Vector3.E3, Vector3.E3.Negated, Vector3.E2));

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v4, Vector3.E1.Negated, Vector3.E3, Vector3.E3.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v3, Vector3.E1, Vector3.E3, Vector3.E3.Negated));

                    dimensionData.Value = valueDelegate(halfSize.Width * 2);
                    dimensionData.Tag = tag;

                    yield return dimensionData;
                }
            }
            else
            {
                // Width
                if (width == true)
                {
                    var dimensionData = new Dimension2Data<Vector3>();

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v2, Vector3.E3, Vector3.E3.Negated, Vector3.E2.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v4, v3, Vector3.E3, Vector3.E3.Negated, Vector3.E2));

                    dimensionData.Value = valueDelegate(halfSize.Width * 2);
                    dimensionData.Tag = tag;

                    yield return dimensionData;
                }

                // Height
                if (height == true)
                {
                    var dimensionData = new Dimension2Data<Vector3>();

                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v1, v4, Vector3.E1.Negated, Vector3.E3, Vector3.E3.Negated));
                    dimensionData.Positions.Add(new Dimension2Position<Vector3>(v2, v3, Vector3.E1, Vector3.E3, Vector3.E3.Negated));

                    dimensionData.Value = valueDelegate(halfSize.Height * 2);
                    dimensionData.Tag = tag;

                    yield return dimensionData;
                }
            }
        }

        /// <summary>
        /// Yields exactly one item holding a single position from start to end, with four candidate
        /// directions around the segment.
        /// </summary>
        public static IEnumerable<IDimension2Data<Vector3>> LineDimensionsData(
            Vector3 start,
            Vector3 end,
            Func<double, string> valueDelegate,
            object tag = null
            )
        {
            // dir points from end to start; only its length and its use as the rotation axis
            // matter below, so swapping start and end gives the same value.
            var dir = start - end;
            var v1 = dir.Perpendicular;
            // Each of v2–v4 is the previous vector turned about dir by the same AngleHelper.PIHalf
            // angle and then normalized. This spreads the candidate directions around the segment,
            // all starting from the perpendicular v1.
            var rotationMatrix = MatrixD3.Rotation(dir, AngleHelper.PIHalf);
            var v2 = rotationMatrix.TransformVector(v1).Normalized;
            var v3 = rotationMatrix.TransformVector(v2).Normalized;
            var v4 = rotationMatrix.TransformVector(v3).Normalized;

            var dimensionData = new Dimension2Data<Vector3>();

            dimensionData.Tag = tag;
            dimensionData.Positions.Add(new Dimension2Position<Vector3>(start, end, new[] { v1, v2, v3, v4 }));

            // The value is the segment length; for start (0, 0, 0) and end (3, 4, 0), dir is (−3,
            // −4, 0) and the delegate receives 5.
            dimensionData.Value = valueDelegate(dir.Norm);

            yield return dimensionData;
        }

        /// <summary>
        /// Same single item as the overload above, but the caller fixes the only direction the
        /// dimension may be drawn toward instead of having four computed around the segment.
        /// </summary>
        public static IEnumerable<IDimension2Data<Vector3>> LineDimensionsData(
            Vector3 start,
            Vector3 end,
            Func<double, string> valueDelegate,
            Vector3 outgoingDirection,
            object tag = null
            )
        {
            var dir = start - end;

            var dimensionData = new Dimension2Data<Vector3>();

            dimensionData.Tag = tag;
            // outgoingDirection is passed through as given, with no normalization or
            // perpendicularity check here.
            dimensionData.Positions.Add(new Dimension2Position<Vector3>(start, end, new[] { outgoingDirection }));

            dimensionData.Value = valueDelegate(dir.Norm);

            yield return dimensionData;
        }

        /// <summary>
        /// Extension method that appends the Positions of every item in dimensionsData to the
        /// target's Positions. The Value and Tag of the source items are dropped, and the target's
        /// own Value and Tag stay unchanged.
        /// </summary>
        public static void SetPositionsFrom<V>(this Dimension2Data<V> dimensionData,
            IEnumerable<IDimension2Data<V>> dimensionsData)
            where V: struct, IVector<V, Double>
        {
            // Enumerating here is what runs a Helper generator and its delegates; passing all
            // three items of a cuboid, for example, adds its twelve edge positions to the target.
            foreach (var v in dimensionsData)
                dimensionData.Positions.Add(v.Positions);
        }
    }
}
