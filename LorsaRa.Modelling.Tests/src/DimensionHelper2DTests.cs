/*
 * Unit tests that pin down how DimensionsHelper<Vector2> handles 2D dimensions: when two
 * Dimension1 or Dimension2 objects count as carrying the same data, what CompareDimensions returns
 * for dimensions that differ only in outgoing direction, how Distinct folds a list of lists into
 * one list without duplicates, and how a DimensionsHelper instance deploys batches of dimension
 * data into a scene. Each test builds its dimensions from concrete coordinates and asserts the
 * helper's answer. Init runs before every test and sets static resource and text measurement
 * state. InitSceneViewer builds the render window and scene that the deploy tests pass to
 * DimensionsHelper and read back.
 */
namespace LorsaRa.Modelling.Tests
{
    using System;
    using System.Collections.Generic;
    using LorsaRa.Common.Colors;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Properties;
    using LorsaRa.Math.LinearAlgebra;
    using LorsaRa.Math.LinearAlgebra.Geometry;
    using LorsaRa.Math.LinearAlgebra.Geometry.D2;
    using LorsaRa.Modelling.Dimensions;
    using LorsaRa.Modelling.Materials;
    using LorsaRa.Modelling.Scene;
    using LorsaRa.Modelling.Scene.D2;
    using LorsaRa.Modelling.Scene.Materials;
    using LorsaRa.Modelling.Scene.Nodes;
    using LorsaRa.Modelling.Scene.Nodes.D2;
    using LorsaRa.Modelling.Scene.Viewers;
    using Microsoft.VisualStudio.TestTools.UnitTesting;

    [TestClass]
    public class DimensionHelper2DTests
    {
        /// <summary>
        /// Both dimensions start at the origin, have length 1 and share direction and value, but d1
        /// spans x in [0, 1] and d2 spans x in [-1, 0]. Matching length, text and outgoing
        /// direction is expected not to be enough when the measured segments are in different
        /// places.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqual_EqualDimensionsNextToEachOther_ReturnsFalse()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "100"
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(-1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "100"
            };

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }
        /// <summary>
        /// Same as the previous case, but d2 is also moved down to y = -1, so it lies side by side
        /// with d1 and is not on the same line. The helper is still expected to report different
        /// data.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqual_EqualDimensionsNextToEachOther2_ReturnsFalse2()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "100"
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, -1.0),
                PointB = new Vector2(-1.0, -1.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "100"
            };

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }

        /// <summary>
        /// Baseline case: all fields are identical, so the data must compare equal.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqualWithEqualDimensions()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0,0.0),
                PointB = new Vector2(1.0,0.0),
                OutgoingDirection = new Vector2(0.0,1.0),
                Value = "100"
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "100"
            };

            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d1,d2));
        }

        /// <summary>
        /// Swapping PointA and PointB measures the same segment, so the order of the anchor points
        /// is expected not to matter. Value is left unset on both dimensions.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqualWithFlippedAnchorPoins()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(1.0, 0.0),
                PointB = new Vector2(0.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
            };

            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }

        /// <summary>
        /// Geometry is identical and only the text differs, "1000 mm" against "1000". A differing
        /// Value alone is expected to make the data unequal, so the value text is not read as the
        /// same quantity.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqualWithDifferentValues()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "1000 mm"
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "1000"
            };

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }
        /// <summary>
        /// d2 swaps the anchor points and also flips the outgoing direction from (0, 1) to (0, -1).
        /// This combination is still expected to count as the same dimension.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqualWithOppositeOutgoingDirections()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "1000"
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(1.0, 0.0),
                PointB = new Vector2(0.0, 0.0),
                OutgoingDirection = new Vector2(0.0, -1.0),
                Value = "1000"
            };

            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }
        /// <summary>
        /// PointA of d2 is at x = 1.1 instead of 1.0. A 0.1 shift in one anchor is expected to
        /// break equality, so anchors are not matched that loosely.
        /// </summary>
        [TestMethod]
        public void Dimension2DataEqualWithMissalignedAnchorPoints()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "1000"
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(1.1, 0.0),
                PointB = new Vector2(0.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
                Value = "1000"
            };

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }
        /// <summary>
        /// Dimension along the diagonal from (0, 0) to (1, 1) with an outgoing direction
        /// perpendicular to it, normalised to about (-0.7071, 0.7071).
        /// </summary>
        [TestMethod]
        public void Dimension2DDataEqual2()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var dir = new Vector2(-1.0, 1.0).Normalized;

            var d1 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0),
                PointB = new Vector2(1.0, 1.0),
                OutgoingDirection = dir,
                Value = "100"
            };

            // d2 is just another name for d1. The assertion below compares it with d3.
            var d2 = d1;

            dir.Negate();

            // d3 uses the diagonal's points moved 3 units along dir, with dir as its outgoing
            // direction. The test expects a dimension that only slides along its outgoing
            // direction, away from the measured points, to keep equal data.
            var d3 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(0.0, 0.0) + dir * 3.0,
                PointB = new Vector2(1.0, 1.0) + dir * 3.0,
                OutgoingDirection = dir,
                Value = "100"
            };

            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d2, d3));
        }

        [TestMethod]
        public void Dimension1DataEqual()
        {
            var textMaterial = new TextMaterial<Vector2>();
            // d1 and d2 both lie on the vertical line x = 0 and differ only by 2 units along their
            // shared outgoing direction (0, 1). They are expected to be equal.
            var d1 = new Dimension1(textMaterial)
            {
                TargetPoint = new Vector2(0.0,0.0),
                OutgoingDirection = new Vector2(0.0,1.0)
            };

            var d2 = new Dimension1(textMaterial)
            {
                TargetPoint = new Vector2(0.0, 2.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
            };


            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));

            // Same text rule as for Dimension2: "1000 mm" and "1000" count as different values.
            d1.Value = "1000 mm";
            d2.Value = "1000";

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));

            d1.Value = "1000";
            d2.Value = "1000";

            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));


            // Flipping d2 to (0, -1) keeps the same line x = 0, and the pair is still expected to
            // be equal.
            d2.OutgoingDirection = new Vector2(0.0, -1.0);

            Assert.IsTrue(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));

            // Moving d2's target to (-1, 0) takes it off the line x = 0, so equality is lost.
            d2.TargetPoint = new Vector2(-1.0, 0.0);

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));

            // test when not vertical

            d1.TargetPoint = new Vector2(0.0, 1.0);
            // d1 now lies on the line through (0, 1) with direction (1, 1). Going from t = 0 to t
            // = -1 along it reaches (-1, 0).
            d1.OutgoingDirection = new Vector2(1.0, 1.0);

            d2.TargetPoint = new Vector2(0.0, 1.0);
            // This overwrites the assignment above, so d2's target is (-1, 0). That point is on
            // d1's line, but d2's direction (-1, 1) is perpendicular to (1, 1) and not opposite to
            // it, so the data is expected to differ.
            d2.TargetPoint = new Vector2(-1.0, 0.0);
            d2.OutgoingDirection = new Vector2(-1.0, 1.0);

            Assert.IsFalse(DimensionsHelper<Vector2>.DimensionDataEqual(d1, d2));
        }

        /// <summary>
        /// Checks CompareDimensions for a series of outgoing direction pairs. The anchor points
        /// differ only in order, and that order was shown above not to matter for equality.
        /// </summary>
        [TestMethod]
        public void DimensionHelperCompareDimensions()
        {
            var textMaterial = new TextMaterial<Vector2>();

            var d1 = new Dimension2(textMaterial)
            { 
                 PointA = new Vector2(0.0, 0.0),
                 PointB = new Vector2(1.0, 0.0),
                 OutgoingDirection = new Vector2(0.0, 1.0),
            };

            var d2 = new Dimension2(textMaterial)
            {
                PointA = new Vector2(1.0, 0.0),
                PointB = new Vector2(0.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0),
            };

            // Flipped anchors with the same direction compare as 0.
            Assert.AreEqual(0, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            // d2's direction is now longer than d1's (length 1.1 against 1.0), and the expected
            // result for (d1, d2) is 1.
            d2.OutgoingDirection = new Vector2(0.0, 1.1);

            Assert.AreEqual(1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            // The comparer is also passed to List.Sort as a Comparison delegate, so its signature
            // must stay (a, b) returning an int.
            var items = new List<Dimension2> { d1, d2 };

            items.Sort(DimensionsHelper<Vector2>.CompareDimensions);

            // A shorter d2 direction (length 0.9) is expected to give -1, the reverse of the 1.1
            // case.
            d2.OutgoingDirection = new Vector2(0.0, 0.9);

            Assert.AreEqual(-1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            // From here the cases pair opposite or rotated directions. Each expected sign is fixed
            // by the assertion that follows it.
            d2.OutgoingDirection = new Vector2(0.0, -1.0);

            Assert.AreEqual(-1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            d1.OutgoingDirection = new Vector2(0.0, -1.0);
            d2.OutgoingDirection = new Vector2(0.0, 1.0);

            // Swapping which side points down reverses the previous -1 to 1.
            Assert.AreEqual(1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            d1.OutgoingDirection = new Vector2(0.0, 1);
            d2.OutgoingDirection = new Vector2(1.0, 0.0);

            // (0, 1) against (1, 0) gives -1, and so does (0, -1) against (1, 0) below.
            Assert.AreEqual(-1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));


            d1.OutgoingDirection = new Vector2(0.0, -1);
            d2.OutgoingDirection = new Vector2(1.0, 0.0);

            Assert.AreEqual(-1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            // (1, 1) against (1, -0.99) and (1, 1) against (-1, 1) both give -1. These fix the
            // expected result for directions that are not axis aligned.
            d1.OutgoingDirection = new Vector2(1.0, 1.0);
            d2.OutgoingDirection = new Vector2(1.0, -0.99);

            Assert.AreEqual(-1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));

            d1.OutgoingDirection = new Vector2(1.0, 1.0);
            d2.OutgoingDirection = new Vector2(-1.0, 1.0);

            Assert.AreEqual(-1, DimensionsHelper<Vector2>.CompareDimensions(d1, d2));
        }

        /// <summary>
        /// Two lists that each hold one Dimension1. The second differs from the first by 1e-12 in
        /// the target's y and in the direction's y.
        /// </summary>
        [TestMethod]
        public void DistinctDimension1()
        {
            var textMaterial = new TextMaterial<Vector2>();

            var list1 = new List<Dimension1<Vector2>>
            {
                new Dimension1(textMaterial)
                {
                    Value = "Value1",
                    TargetPoint = new Vector2(0.0, 1.0),
                    OutgoingDirection = new Vector2(1.0, 1.0)
                }
            };

            var list2 = new List<Dimension1<Vector2>>
            {
                new Dimension1(textMaterial)
                {
                    Value = "Value1",
                    TargetPoint = new Vector2(0.0, 1.000000000001),
                    OutgoingDirection = new Vector2(1.0, 0.999999999999)
                }
            };

            var doubleList = new List<List<Dimension1<Vector2>>>();
            doubleList.Add(list1);
            doubleList.Add(list2);

            // Distinct changes doubleList in place. The expected result is a single list holding a
            // single dimension, so values that differ by about 1e-12 are treated as duplicates.
            DimensionsHelper<Vector2>.Distinct(doubleList);

            Assert.AreEqual(1, doubleList.Count);
            Assert.AreEqual(1, doubleList[0].Count);
        }
        /// <summary>
        /// Builds 10 entries: five copies of the segment (1, 0) to (2, 0) facing up, each followed
        /// by the same segment with swapped anchors facing down.
        /// </summary>
        [TestMethod]
        public void DistinctDimension2WillRemoveDuplicitiesFromSingleList()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var list1 = new List<Dimension2<Vector2>>();

            for (var i = 0; i < 5; i++)
            {
                list1.Add(new Dimension2(textMaterial)
                {
                    Value = "Value1",
                    PointA = new Vector2(1.0, 0.0),
                    PointB = new Vector2(2.0, 0.0),
                    OutgoingDirection = new Vector2(0.0, 1.0)
                }); 
                
                list1.Add(new Dimension2(textMaterial)
                {
                    Value = "Value1",
                    PointA = new Vector2(2.0, 0.0),
                    PointB = new Vector2(1.0, 0.0),
                    OutgoingDirection = new Vector2(0.0, -1.0)
                });
            }

            var doubleList = new List<List<Dimension2<Vector2>>>();
            doubleList.Add(list1);

            DimensionsHelper<Vector2>.Distinct(doubleList);

            Assert.AreEqual(1, doubleList.Count);
            // Only the two variants survive, in the order they first appeared: up first, then
            // down. The flipped-and-opposite variant is kept here even though DimensionDataEqual
            // treats such a pair as equal data.
            Assert.AreEqual(2, doubleList[0].Count);

            Helper.AssertAreEqual(new Vector2(1.0, 0.0), doubleList[0][0].PointA, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(2.0, 0.0), doubleList[0][0].PointB, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(0.0, 1.0), doubleList[0][0].OutgoingDirection, 1.0E-12);

            Helper.AssertAreEqual(new Vector2(2.0, 0.0), doubleList[0][1].PointA, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(1.0, 0.0), doubleList[0][1].PointB, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(0.0, -1.0), doubleList[0][1].OutgoingDirection, 1.0E-12);
        }
        /// <summary>
        /// Three parallel horizontal dimensions from x = 1 to x = 2 at y = 0, y = 1 and y = 0.5,
        /// all facing (0, 1) with the same value. The third one also lists PointB before PointA.
        /// </summary>
        [TestMethod]
        public void DistinctDimension2WillSelectTheRightVariant()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var list1 = new List<Dimension2<Vector2>>();

            list1.Add(new Dimension2(textMaterial)
            {
                Value = "Value1",
                PointA = new Vector2(1.0, 0.0),
                PointB = new Vector2(2.0, 0.0),
                OutgoingDirection = new Vector2(0.0, 1.0)
            });

            list1.Add(new Dimension2(textMaterial)
            {
                Value = "Value1",
                PointA = new Vector2(1.0, 1.0),
                PointB = new Vector2(2.0, 1.0),
                OutgoingDirection = new Vector2(0.0, 1.0)
            });

            list1.Add(new Dimension2(textMaterial)
            {
                Value = "Value1",
                PointB = new Vector2(1.0, 0.5),
                PointA = new Vector2(2.0, 0.5),
                OutgoingDirection = new Vector2(0.0, 1.0)
            });

            var doubleList = new List<List<Dimension2<Vector2>>>();
            doubleList.Add(list1);

            DimensionsHelper<Vector2>.Distinct(doubleList);

            Assert.AreEqual(1, doubleList.Count);
            // Distinct is expected to keep exactly one of the three.
            Assert.AreEqual(1, doubleList[0].Count);

            // The one kept is the y = 1 dimension, the furthest of the three along the shared
            // outgoing direction (0, 1), with its anchor order unchanged.
            Helper.AssertAreEqual(new Vector2(1.0, 1.0), doubleList[0][0].PointA, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(2.0, 1.0), doubleList[0][0].PointB, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(0.0, 1.0), doubleList[0][0].OutgoingDirection, 1.0E-12);
        }

        /// <summary>
        /// Both lists hold the same up and down variants of one segment, but in opposite order.
        /// </summary>
        [TestMethod]
        public void DistinctDimension2()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var list1 = new List<Dimension2<Vector2>>
            {
                new Dimension2(textMaterial)
                {
                    Value = "Value1",
                    PointA = new Vector2(1.0,0.0),
                    PointB = new Vector2(2.0,0.0),
                    OutgoingDirection = new Vector2(0.0, 1.0)
                },
                new Dimension2(textMaterial)
                {
                    Value = "Value1",
                    PointA = new Vector2(1.0,0.0),
                    PointB = new Vector2(2.0,0.0),
                    OutgoingDirection = new Vector2(0.0, -1.0)
                }
            };

            var list2 = new List<Dimension2<Vector2>>
            {
                new Dimension2(textMaterial)
                {
                    Value = "Value1",
                    PointA = new Vector2(1.0,0.0),
                    PointB = new Vector2(2.0,0.0),
                    OutgoingDirection = new Vector2(0.0, -1.0)
                },
                new Dimension2(textMaterial)
                {
                    Value = "Value1",
                    PointA = new Vector2(1.0,0.0),
                    PointB = new Vector2(2.0,0.0),
                    OutgoingDirection = new Vector2(0.0, 1.0)
                }
            };

            var doubleList = new List<List<Dimension2<Vector2>>>();
            doubleList.Add(list1);
            doubleList.Add(list2);

            DimensionsHelper<Vector2>.Distinct(doubleList);

            Assert.AreEqual(1, doubleList.Count);
            // After merging, one list with two entries is expected. The order follows list1 (up,
            // then down), so entries from the first list win over later duplicates.
            Assert.AreEqual(2, doubleList[0].Count);

            Helper.AssertAreEqual(new Vector2(1.0, 0.0), doubleList[0][0].PointA, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(2.0, 0.0), doubleList[0][0].PointB, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(0.0, 1.0), doubleList[0][0].OutgoingDirection, 1.0E-12);

            Helper.AssertAreEqual(new Vector2(1.0, 0.0), doubleList[0][1].PointA, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(2.0, 0.0), doubleList[0][1].PointB, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(0.0, -1.0), doubleList[0][1].OutgoingDirection, 1.0E-12);
        }


        /// <summary>
        /// Same target point with outgoing directions (1, 1) and (-1, -1), each in its own list.
        /// </summary>
        [TestMethod]
        public void DistinctDimension1WithOppositeOutgoingDirection()
        {
            var textMaterial = new TextMaterial<Vector2>();
            var list1 = new List<Dimension1<Vector2>>{
                new Dimension1(textMaterial)
                {
                    Value = "Value1",
                    TargetPoint = new Vector2(0.0,1.0),
                    OutgoingDirection = new Vector2(1.0,1.0)
                }
            };

            var list2 = new List<Dimension1<Vector2>>{
                new Dimension1(textMaterial)
                {
                    Value = "Value1",
                    TargetPoint = new Vector2(0.0,1.0),
                    OutgoingDirection = new Vector2(-1.0,-1.0)
                }
            };

            var doubleList = new List<List<Dimension1<Vector2>>>();
            doubleList.Add(list1);
            doubleList.Add(list2);

            DimensionsHelper<Vector2>.Distinct(doubleList);

            // The lists merge into one, but both dimensions stay, so opposite outgoing directions
            // are not treated as duplicates by Distinct.
            Assert.AreEqual(1, doubleList.Count);
            Assert.AreEqual(2, doubleList[0].Count);
        }

        /// <summary>
        /// With no dimension data in the batch, DeployDimensions is expected to leave the scene
        /// with one child. That count is the baseline the next test adds to.
        /// </summary>
        [TestMethod]
        public void DeployDimensionsWithEmptyBatch()
        {
            InitSceneViewer(out var rw);
            var dimensionsHelper = new DimensionsHelper(rw);

            // The factory ignores the data argument and only builds a Dimension1 from the text
            // material it is given.
            var batch = new DimensionDataBatch<Vector2>((tm, data) => new Dimension1(tm));
            dimensionsHelper.DimensionBatches.Add(batch);

            dimensionsHelper.DeployDimensions();

            Assert.AreEqual(1, dimensionsHelper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Count);
        }

        /// <summary>
        /// Deploys one Dimension1Data with a single position and checks the node it produces.
        /// </summary>
        [TestMethod]
        public void DeployDimensions()
        {
            InitSceneViewer(out var rw);
            var dimensionsHelper = new DimensionsHelper(rw);

            var batch = new DimensionDataBatch<Vector2>((tm, data) => new Dimension1(tm));
            var dimensionData = new Dimension1Data<Vector2>();
            dimensionData.Value = "value";
            // Position built from point (0, 0) and direction (1, 0). The assertions below expect
            // these to become TargetPoint and ValueDirection.
            dimensionData.Positions.Add(new Dimension1Position<Vector2>(new Vector2(0.0, 0.0), new Vector2(1.0, 0.0)));
            batch.DimensionsData = new IDimensionData<Vector2>[] { dimensionData };

            dimensionsHelper.DimensionBatches.Add(batch);

            dimensionsHelper.DeployDimensions();

            // The one position adds one node to the baseline child, giving 2, and the new node is
            // expected at index 1.
            Assert.AreEqual(2, dimensionsHelper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Count);

            var node = dimensionsHelper.RenderWindow.SceneViewer2D.SceneManager.Scene.Children[1] as Dimension1;

            Assert.AreEqual("value", node.Value);
            Helper.AssertAreEqual(new Vector2(1.0, 0.0), node.ValueDirection, 1.0E-12);
            Helper.AssertAreEqual(new Vector2(0.0, 0.0), node.TargetPoint, 1.0E-12);
            // The expected OutgoingDirection is not the raw (1, 0). It has length 0.004 along x,
            // so the deployed node's outgoing vector is expected to be derived by the helper
            // rather than copied from the position.
            Helper.AssertAreEqual(new Vector2(0.0040, 0.0), node.OutgoingDirection, 1.0E-12);
        }

        /// <summary>
        /// Clone must produce one new position object for each position in the source, with no
        /// duplicated entries.
        /// </summary>
        [TestMethod]
        public void Dimension1DataCloneCopiesEachPositionOnce()
        {
            var dimensionData = new Dimension1Data<Vector2>();
            dimensionData.Positions.Add(new Dimension1Position<Vector2>(new Vector2(0.0, 0.0), new Vector2(1.0, 0.0)));

            var clone = (Dimension1Data<Vector2>)dimensionData.Clone();

            // The clone holds one copy of each position, not the shared one as well.
            Assert.AreEqual(1, clone.Positions.Count);
            Assert.AreNotSame(dimensionData.Positions[0], clone.Positions[0]);
        }

        /// <summary>
        /// Runs before every test. Both assignments set static state shared by every node, so each
        /// test starts from the same resources and text measurement.
        /// </summary>
        [TestInitialize]
        public void Init()
        {
            ResourceValue<string>.AddResourceSet(Resources.ResourceManager);

            // Text sizes in these tests come from this fixed measurement. Expected positions such
            // as the deployed outgoing vector depend on it.
            TextNode<Vector2>.TextMeasurement = new UnitTestTextMeasurement(0.003);

        }

        /// <summary>
        /// Builds the viewers, camera, scene manager and host that a DimensionsHelper needs, and
        /// returns only the render window.
        /// </summary>
        private static void InitSceneViewer(out RenderWindow<Vector2> rw)
        {
            var sm0 = new SurfaceMeshParameters<Vector2>(new UniformParametricCurveMesher(1.0), new UniformParametricSurfaceMesher(1.0, false), 100.0);
            var sceneViewMode = new SceneViewMode<Vector2>(new SurfaceMaterial<Vector2>(new ColorBrush(Colors.Black), sm0), new TextMaterial<Vector2>());

            var sceneViewer2D = new UnitTestSceneViewer2D(sceneViewMode);
            var sceneViewer3D = new UnitTestSceneViewer2D(sceneViewMode);

            sceneViewer2D.Camera = new CameraNode(10.0);
            sceneViewer3D.Camera = new CameraNode(10.0);

            // The empty SceneNode set here is the scene whose Children the deploy tests count.
            var sceneManager2D = new SceneManager();

            sceneManager2D.Scene = new LorsaRa.Modelling.Scene.Nodes.SceneNode<Vector2>();
            // sceneManager2D is given only to this host, and the deploy tests read the scene back
            // through rw.SceneViewer2D.SceneManager. Registering rw with the host below is
            // therefore the only link between them.
            var sceneHost2D = new SceneEditorHost(sceneManager2D);

            // The view host is given a fixed size of 1200 by 800.
            var viewHost = new UnitTestSceneViewHost(new Size2(1200.0, 800.0));

            rw = new RenderWindow<Vector2>(viewHost, sceneViewer2D, sceneViewer3D);
            sceneHost2D.AddRenderWindow(rw);
        }
    }
}
