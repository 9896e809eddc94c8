/*
 * Holds the settings for placing a batch of dimensions, together with a delegate that builds one
 * 2D dimension from a text material and one data item. The constructor requires that delegate and
 * gives every other setting a default, and all of those settings stay writable. The two static
 * factories supply delegates that build a Dimension2 or a Dimension1.
 */
using System;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Common;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Materials;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Modelling.Scene.Nodes.D2;

namespace LorsaRa.Modelling.Scene
{
    public class DimensionDataBatch<V>
        where V : struct, IVector<V, double>
    {
        private Func<TextMaterial<Vector2>, IDimensionData<V>, IDimension<Vector2>> _dimensionAllocator;


        public DimensionDataBatch(Func<TextMaterial<Vector2>, IDimensionData<V>, IDimension<Vector2>> dimensionAllocator)
        {
            // The allocator is the only required input, because every other setting below gets a
            // usable default.
            ValidationHelper.ValidateNonNullArgument(dimensionAllocator, nameof(dimensionAllocator));

            this.MinimalDistance = 0.004;
            this.Step = 0.005;
            this.MaxSteps = 100;
            this.TestVisibility = true;
            this.DimensionEnd = DimensionEnd.ClosedFilled;
            this._dimensionAllocator = dimensionAllocator;
            this.TestDimensionIntersections = true;
            this.TestSceneIntersections = true;
            this.AddDimensionIfMaxStepIsReached = true;
            this.ComputeInitialDimensionDistance = true;
        }

        public static DimensionDataBatch<V> CreateDimension2Batch()
        {
            // The data argument is ignored, so each call builds a new Dimension2 from the text
            // material alone.
            return new DimensionDataBatch<V>((textMaterial, data) => new Dimension2(textMaterial));
        }

        public static DimensionDataBatch<V> CreateDimension1Batch()
        {
            // As above, but each call builds a Dimension1, and the data item is again not used.
            return new DimensionDataBatch<V>((textMaterial, data) => new Dimension1(textMaterial));
        }

        public IDimensionData<V>[] DimensionsData { get; set; }


        public TextMaterial<Vector2> TextMaterial { get; set; }

        public SurfaceMaterial<Vector2> Material { get; set; }

        public ISceneNodeLayer Layer { get; set; }

        public Double MinimalDistance { get; set; }

        public Double Step { get; set; }

        public Int32 MaxSteps { get; set; }

        public Boolean TestVisibility { get; set; }

        public DimensionEnd DimensionEnd { get; set; }

        /// <summary>
        /// There is no setter, so the allocator chosen at construction stays fixed for the life of
        /// the batch.
        /// </summary>
        public Func<TextMaterial<Vector2>, IDimensionData<V>, IDimension<Vector2>> DimensionAllocator => this._dimensionAllocator;

        public Boolean TestSceneIntersections { get; set; }

        public Boolean TestDimensionIntersections { get; set; }

        public Boolean AddDimensionIfMaxStepIsReached { get; set; }

        public Boolean ComputeInitialDimensionDistance { get; set; }
    } 
}
