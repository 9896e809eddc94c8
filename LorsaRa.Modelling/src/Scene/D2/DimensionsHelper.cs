/*
 * Places dimension annotations in a two-dimensional scene. For each batch that has data, the
 * inherited Dimension1Positions collection is refilled with one sorted candidate list per
 * Dimension1Data entry. That collection is then handed to SelectDimension1Positions together with
 * the batch. After every batch has been processed, each node in the inherited Dimensions1
 * collection is added as a child of the scene reached through the render window's 2D scene viewer.
 */
using LorsaRa.Math;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Nodes;
using System;
using System.Collections.Generic;
using LorsaRa.Modelling.Scene.Nodes.D2;
using LorsaRa.Common.Collections;

namespace LorsaRa.Modelling.Scene.D2
{
    /// <summary>
    /// Provides a default two dimensional implementation of
    /// <see cref="DimensionsHelper{TVector}"/>.
    /// </summary>
    public class DimensionsHelper
        : DimensionsHelper<Vector2>
    {
        /// <summary>
        /// Initializes a new <see cref="DimensionsHelper"/> instance.
        /// </summary>
        /// <param name="renderWindow">The <see cref="RenderWindow{TVector}"/>
        /// the <see cref="DimensionsHelper"/> belongs to.</param>
        /// <param name="sceneNodes">The <see cref="ISceneNode{TVector}"/>'s the
        /// dimensions should be deployed for.</param>
        public DimensionsHelper(
            RenderWindow<Vector2> renderWindow, ISceneNode<Vector2>[] sceneNodes)
                : base(renderWindow, sceneNodes)
        { }

        /// <summary>
        /// Initializes a new <see cref="DimensionsHelper"/> instance.
        /// </summary>
        /// <param name="renderWindow">The <see cref="RenderWindow{TVector}"/>
        /// the <see cref="DimensionsHelper"/> belongs to.</param>
        public DimensionsHelper(
            RenderWindow<Vector2> renderWindow)
                : base(renderWindow)
        { }

        /// <inheritdoc />
        protected override void DoDeployDimensions()
        {
            foreach (var batch in DimensionBatches)
            {
                // Batches with no dimension data are skipped entirely, so
                // SelectDimension1Positions is never called for them.
                if (!batch.DimensionsData.IsNullOrEmpty())
                {
                    // The collection is shared across batches, so it is cleared here; otherwise
                    // SelectDimension1Positions would also see the previous batch's candidate
                    // lists.
                    Dimension1Positions.Clear();

                    foreach (var dimensionData in batch.DimensionsData)
                    {
                        // Only Dimension1Data entries produce candidates here; any other dimension
                        // data type in the batch is ignored.
                        if (dimensionData is Dimension1Data<Vector2>)
                        {
                            var d1s =
                                CreateDimensions1(
                                    dimensionData as Dimension1Data<Vector2>, batch);

                            // Empty candidate lists are not added, so every list handed to
                            // SelectDimension1Positions holds at least one candidate.
                            if (!d1s.IsNullOrEmpty())
                            {
                                Dimension1Positions.Add(d1s);
                            }
                        }
                    }

                    SelectDimension1Positions(Dimension1Positions, batch);
                }
            }

            // This runs once, after all batches, and adds whatever Dimensions1 holds at that point
            // to the scene's children.
            foreach (var d1 in Dimensions1)
            {
                RenderWindow.SceneViewer2D.SceneManager.Scene.Children.Add(d1);
            }
        }

        /// <inheritdoc />
        protected override CompoundBoundingRegion<Vector2> CreateSceneBoundingRegion()
        {
            // The fully qualified name selects the D2 compound region rather than the generic base
            // type.
            return new Math.LinearAlgebra.Geometry.D2.CompoundBoundingRegion();
        }

        private List<Dimension1<Vector2>> CreateDimensions1(
            Dimension1Data<Vector2> dimension1Data, DimensionDataBatch<Vector2> batch)
        {
            var ret = new List<Dimension1<Vector2>>();

            // The same result list is passed to ConstructDimensions1 for every position, so the
            // candidates for all positions of this entry are collected in one list.
            foreach (var position in dimension1Data.Positions)
            {
                ConstructDimensions1(position,
                    dimension1Data.Value, dimension1Data.Tag, batch, dimension1Data, ret);
            }

            // Candidates are ordered by the sign of the outgoing direction, descending on X2 and
            // then on X1. For example, (0,1), (1,-1) and (-1,1) sort to (0,1), (-1,1), (1,-1).
            // Only signs are compared, so (1,5) and (2,0.1) tie, and List.Sort does not keep ties
            // in their original order.
            ret.Sort((a, b) =>
            {
                var cmp = System.Math.Sign(b.OutgoingDirection.X2).CompareTo(System.Math.Sign(a.OutgoingDirection.X2));
                if (cmp != 0)
                    return cmp;

                return System.Math.Sign(b.OutgoingDirection.X1).CompareTo(System.Math.Sign(a.OutgoingDirection.X1));
            });

            return ret;
        }
    }

}
