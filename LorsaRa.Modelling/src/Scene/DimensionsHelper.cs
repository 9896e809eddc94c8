using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D2;
using LorsaRa.Modelling.Dimensions;
using LorsaRa.Modelling.Scene.Nodes;

namespace LorsaRa.Modelling.Scene
{
    public abstract class DimensionsHelper<V> where V: struct, IVector<V, double>
    {
        #region Constants

        public const double MinimalDimension2Length = 1e-6;
        public const double MinimalDimensionOutgoingVectorLengthSquared = 1e-14;
        public const int DimensionsCountLimit = 500;

        #endregion

        private CompoundBoundingRegion<V> _sceneBoundingRegion;

        #region Constructors

        protected DimensionsHelper(RenderWindow<V> renderWindow) : this(renderWindow, new ISceneNode<V>[0])
        {
        }

        protected DimensionsHelper(RenderWindow<V> renderWindow, ISceneNode<V>[] sceneNodes)
        {
            ValidationHelper.ValidateNonNullArgument(renderWindow, "renderWindow");
            ValidationHelper.ValidateNonNullArgument(sceneNodes, "sceneNodes");

            SceneNodes = sceneNodes;

            RenderWindow = renderWindow;

            // The defaults match the documented values: 1/250 = 0.004 for the end mark and 0.001
            // for the corner offset.
            DimensionEndSize = 1.0/250.0;
            CornerOffset = 0.001;
        }

        #endregion

        /// <summary>
        /// Creates the collection of the dimensions positions for the defined data batch.
        /// The collection is created just once per dimension batch and reused so the 
        /// deployed dimension position can be changed in data batch post-deploy event
        /// if for example dimension value or style is changed.
        /// </summary>
        protected List<List<Dimension2<Vector2>>> Dimension2Positions { get; } = new List<List<Dimension2<Vector2>>>();

        /// <summary>
        /// Creates the collection of the dimensions positions for the defined data batch.
        /// The collection is created just once per dimension batch and reused so the 
        /// deployed dimension position can be changed in data batch post-deploy event
        /// if for example dimension value or style is changed.
        /// </summary>
        protected List<List<Dimension1<Vector2>>> Dimension1Positions { get; } = new List<List<Dimension1<Vector2>>>();

        /// <summary>
        /// Keeps the current list of deployed 2d dimensions. 
        /// </summary>
        protected List<Dimension2<Vector2>> Dimensions2 { get; } = new List<Dimension2<Vector2>>();

        /// <summary>
        /// Keeps the current list of deployed 1d dimensions. 
        /// </summary>
        protected List<Dimension1<Vector2>> Dimensions1 { get; } = new List<Dimension1<Vector2>>();

        #region Fields

        private List<DimensionDataBatch<V>> _dimensionBatches = new List<DimensionDataBatch<V>>();
        private List<IBoundingRegion<Vector2>> _sceneBoundings = new List<IBoundingRegion<Vector2>>();
        private List<IBoundingRegion<Vector2>> _dimensionBoundings = new List<IBoundingRegion<Vector2>>();

        #endregion

        #region Properties

        /// <summary>
        /// Returns the collection with DimensionDataBatch. Each can be
        /// visible separately.
        /// </summary>
        public IList<DimensionDataBatch<V>> DimensionBatches => _dimensionBatches;


        /// <summary>
        /// Returns or sets the thickness of the dimension mark at each dimension end.
        /// By default it is 0.004.
        /// </summary>
        public double DimensionEndSize { get; set; }

        /// <summary>
        /// Returns or sets the offset of the mark for the dimension origin.
        /// By default it is 0.001.
        /// </summary>
        public double CornerOffset { get; set; }

        /// <summary>
        /// Returns the 2d window on which the dimensions are displayed.
        /// The property is set within the constructor. When the window is
        /// no longer valid the dimensions helper has to be destroyed as well.
        /// </summary>
        public RenderWindow<V> RenderWindow { get; }

        /// <summary>
        /// Holds the scene nodes to take into account when deploying dimensions.
        /// </summary>
        public ISceneNode<V>[] SceneNodes { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Deploys all dimensions.
        /// </summary>
        public void DeployDimensions()
        {
            RemoveDimensions();
            // RemoveDimensions runs first, so earlier dimensions leave the view even when this
            // call places nothing. Batches with null DimensionsData count as zero. When the
            // combined count is above DimensionsCountLimit (500), the whole deployment is skipped,
            // not cut down to fit.
            if (DimensionBatches.Count == 0 || DimensionBatches.Sum(b => b.DimensionsData?.Length ?? 0) > DimensionsCountLimit)
            {
                return;
            }

            // Both collision lists are filled only during a deployment. Clearing them here and
            // again after DoDeployDimensions keeps regions from an earlier call out of the
            // intersection tests.
            _sceneBoundings.Clear();
            _dimensionBoundings.Clear();
            if (DimensionBatches.Any(b => b.TestSceneIntersections))
            {
                // Reading SceneBoundingRegion may build and cache the region. It is null only if
                // CreateSceneBoundingRegion returns null, and then scene intersections are not
                // tested.
                CompoundBoundingRegion<V> sceneBoundingRegion = SceneBoundingRegion;
                if (sceneBoundingRegion != null)
                {
                    // The scene region is moved into viewport space with the scene viewer, then
                    // carried back into world space with the 2D viewer. This puts the scene boxes
                    // in the same 2D world space as the dimension bounding boxes they are tested
                    // against.
                    sceneBoundingRegion = LorsaRa.Math.LinearAlgebra.Geometry.Helper.TransformClone<CompoundBoundingRegion<V>, V>(sceneBoundingRegion, RenderWindow.SceneViewer.WorldToViewport);

                    IBoundingRegion<Vector2> sceneBounding = Convert(sceneBoundingRegion);
                    sceneBounding.Transform(RenderWindow.SceneViewer2D.ViewportToWorld);

                    _sceneBoundings.Add(sceneBounding);
                }
            }

            DoDeployDimensions();

            _sceneBoundings.Clear();
            _dimensionBoundings.Clear();
        }

        protected abstract CompoundBoundingRegion<V> CreateSceneBoundingRegion();

        public void SetSceneNodes(IEnumerable<ISceneNode<V>> sceneNodes)
        {
            SceneNodes = sceneNodes.ToArray();
            // Clearing the cache makes the next read of SceneBoundingRegion rebuild it from the
            // new nodes.
            _sceneBoundingRegion = null;
        }

        protected abstract void DoDeployDimensions();

        /// <summary>
        /// Adds one 2d dimension per outgoing direction of the position (one without leader when it has
        /// none); directions that vanish on screen are skipped.
        /// </summary>
        protected void ConstructDimensions1(Dimension1Position<V> position, string value, object tag,
            DimensionDataBatch<V> batch, IDimensionData<V> dimensionData, IList<Dimension1<Vector2>> result)
        {
            if (!RenderWindow.TryTransformPointTo2d(position.TargetPoint, out Vector2 targetPoint))
                return;

            foreach (V direction in position.OutgoingDirections.Count == 0 ? new V[1] : position.OutgoingDirections)
            {
                V end = position.TargetPoint;
                end.Plus(direction);
                if (!RenderWindow.TryTransformPointTo2d(end, out Vector2 outgoingDirection))
                    continue;

                outgoingDirection -= targetPoint;
                if (!direction.IsZero && outgoingDirection.NormSquared < MinimalDimensionOutgoingVectorLengthSquared)
                    continue;

                var dimension = batch.DimensionAllocator(batch.TextMaterial ?? RenderWindow.SceneViewer2D.SceneViewMode.DefaultTextMaterial, dimensionData) as Dimension1<Vector2>;
                using (dimension.SuppressUpdate())
                {
                    dimension.TargetPoint = targetPoint;
                    dimension.OutgoingDirection = outgoingDirection;
                    // The text runs horizontally, away from the target.
                    dimension.ValueDirection = outgoingDirection.X1 < 0 ? Vector2.E1Negated : Vector2.E1;
                    dimension.Material = batch.Material;
                    dimension.DimensionEndSize = DimensionEndSize;
                    dimension.Value = value;
                    dimension.DimensionEnd = batch.DimensionEnd;
                    dimension.Layer = batch.Layer;
                    dimension.Tag = tag;
                }
                result.Add(dimension);
            }
        }

        public void Clear()
        {
            DimensionBatches.Clear();
            RemoveDimensions();
        }

        /// <summary>
        /// Removes finally deployed dimensions from the scene view.
        /// </summary>
        public void RemoveDimensions()
        {
            // Without a scene manager nothing is removed, and Dimensions1 and Dimensions2 keep
            // their entries, so a later call can still remove them.
            if (RenderWindow.SceneViewer2D.SceneManager == null)
            {
                return;
            }
            var sceneNodes = RenderWindow.SceneViewer2D.SceneManager.Scene.Children;
            foreach (var dimension in Dimensions1)
            {
                sceneNodes.Remove(dimension);
            }

            foreach (var dimension in Dimensions2)
            {
                sceneNodes.Remove(dimension);
            }

            Dimensions1.Clear();
            Dimensions2.Clear();
        }

        #region Protected Region

        protected CompoundBoundingRegion<V> SceneBoundingRegion
        {
            get
            {
                // The region is built lazily and cached until SetSceneNodes resets it.
                // CreateSceneBoundingRegion must return an object whose Children can be cleared,
                // because FillSceneBoundingRegion clears them before filling.
                if (_sceneBoundingRegion == null)
                {
                    _sceneBoundingRegion = CreateSceneBoundingRegion();
                    FillSceneBoundingRegion();
                }
                return _sceneBoundingRegion;
            }
        }

        /// <summary>
        /// Identifies the equal dimensions and removes its duplications.
        /// </summary>
        public static void Distinct(IList<List<Dimension2<Vector2>>> dimensionPositions)
        {
            // Each inner list holds the position variants of one dimension. Every variant is
            // checked against the later variants of its own list and against every variant of the
            // later lists.
            for (int i = 0; i < dimensionPositions.Count; ++i)
            {
                List<Dimension2<Vector2>> variants = dimensionPositions[i];
                for (int k = 0; k < variants.Count; ++k)
                {
                    Dimension2<Vector2> d = variants[k];
                    // j starts at i so the variant's own list is searched too, beginning after
                    // position k.
                    for (int j = i; j < dimensionPositions.Count; ++j)
                    {
                        List<Dimension2<Vector2>> testVariants = dimensionPositions[j];
                        // Loop in list backwards so we can delete it while 
                        // doing the loop.
                        for (int l = (ReferenceEquals(variants, testVariants)) ? k + 1 : 0, n = testVariants.Count - 1; n >= l; --n)
                        {
                            Dimension2<Vector2> testD = testVariants[n];
                            if (DimensionDataEqual(d, testD))
                            {
                                bool sameDirection = LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(testD.OutgoingDirection, d.OutgoingDirection, 1e-3);
                                // Within one list, an equal variant with the same direction is a
                                // duplicate. The one lying farther along its outgoing direction
                                // (larger dot product of PointA with OutgoingDirection) takes slot
                                // k, and the other is removed. Equal variants with opposite
                                // directions in one list are both kept as alternatives.
                                if (ReferenceEquals(variants, testVariants))
                                {
                                    if (sameDirection)
                                    {
                                        if (d.PointA.DotProduct(d.OutgoingDirection) < testD.PointA.DotProduct(testD.OutgoingDirection))
                                        {
                                            variants[k] = testD;
                                        }
                                        testVariants.RemoveAt(n);
                                    }
                                }
                                else if (!sameDirection)
                                {
                                    variants.Add(testD);
                                    testVariants.RemoveAt(n);
                                }
                                else
                                {
                                    if (d.PointA.DotProduct(d.OutgoingDirection) < testD.PointA.DotProduct(testD.OutgoingDirection))
                                    {
                                        variants[k] = testD;
                                    }
                                    testVariants.RemoveAt(n);
                                }
                            }
                        }
                    }
                }
            }

            // Lists emptied by the merge are dropped. Walking backwards keeps the remaining
            // indices valid during RemoveAt.
            for (int i = dimensionPositions.Count - 1; i >= 0; --i)
            {
                if (dimensionPositions[i].Count == 0)
                {
                    dimensionPositions.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Identifies the equal dimensions and removes its duplications.
        /// </summary>
        public static void Distinct(List<List<Dimension1<Vector2>>> dimensionPositions)
        {
            // Each list is compared only with the lists after it. Equal variants found there are
            // taken out of those lists, so each dimension ends up in its lowest-index list.
            for (int i = 0; i < dimensionPositions.Count - 1; ++i)
            {
                List<Dimension1<Vector2>> variants = dimensionPositions[i];
                // Variants added to this list during the pass go to the end. Walking k backwards
                // means they are not compared again.
                for (int k = variants.Count - 1; k >= 0; --k)
                {
                    Dimension1<Vector2> d = variants[k];
                    // Test with higher dimension batches.
                    for (int j = i + 1; j < dimensionPositions.Count; ++j)
                    {
                        List<Dimension1<Vector2>> testVariants = dimensionPositions[j];
                        for (int l = 0; l < testVariants.Count; ++l)
                        {
                            Dimension1<Vector2> testD = testVariants[l];
                            if (ReferenceEquals(testD, d) || !DimensionDataEqual(d, testD))
                            {
                                continue;
                            }
                            // A matching variant pointing the same way is just removed. One
                            // pointing another way is moved into this list as an alternative.
                            if (!LorsaRa.Math.LinearAlgebra.Helper.VectorEqual(testD.OutgoingDirection, d.OutgoingDirection, 1e-3))
                            {
                                variants.Add(testD);
                            }
                            testVariants.RemoveAt(l);
                            // This steps back one after RemoveAt so the element that shifted into
                            // slot l is not skipped.
                            l--;
                        }
                    }
                }
            }

            for (int i = dimensionPositions.Count - 1; i >= 0; --i)
            {
                if (dimensionPositions[i].Count == 0)
                {
                    dimensionPositions.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Alters the dimension variants such that only the
        /// best variants for the lowest steps are computed.
        /// </summary>
        /// <param name="allDimensionPositionVariants">Collection of the variants of dimension positions.</param>
        /// <param name="dimensionBatch">The data batch of the variants.</param>
        protected void SelectDimension1Positions(IList<List<Dimension1<Vector2>>> allDimensionPositionVariants,
            DimensionDataBatch<V> dimensionBatch)
        {
            // Steps are counted per variant instance, not per dimension. The loop below ends
            // because every pass either removes a variant list or raises a step until MaxSteps is
            // reached.
            if (allDimensionPositionVariants.Count == 0)
            {
                return;
            }

            var buffer = new List<PointIntersection<Vector2>>();
            var steps = new Dictionary<IDimension<Vector2>, int>();

            // Compute the directions and initial steps.
            foreach (var dimensionVariants in allDimensionPositionVariants)
            {
                foreach (var variant in dimensionVariants)
                {
                    steps[variant] = 0;
                    // A zero outgoing direction has no direction to step along. Such a variant
                    // keeps step 0 and is accepted at its first test regardless of intersections.
                    if (variant.OutgoingDirection.IsZero)
                    {
                        continue;
                    }
                    Vector2 variantCenter = variant.TargetPoint;
                    Vector2 normalizedDirection = variant.OutgoingDirection.Normalized;
                    // move dimension slightly

                    variantCenter.Plus(normalizedDirection*-1e-6);
                    double outgoingDirectionLength = ComputeInitialDimensionDistance(buffer, variant, steps, variantCenter,
                        normalizedDirection, dimensionBatch);

                    variant.OutgoingDirection = normalizedDirection * outgoingDirectionLength;
                }
                
                // Sort so that the shortest dimensions are first, we want to iterate
                dimensionVariants.Sort((a, b) => a.OutgoingDirection.NormSquared.CompareTo(b.OutgoingDirection.NormSquared));
            }

            // step on each dimension variants - for all dims at the same rate
            // we try lowest steps first, 1, 2, 3, ..., map steps to dimensions.
            // Here the n:th variant becomes the best fit if it is the first one
            // to reach the lowest step that is not intersected.
            var dimensionBoundingBox =
                new LorsaRa.Math.LinearAlgebra.Geometry.D2.CompoundBoundingRegion();
            // Only the first remaining list is handled in each pass, and it is removed once one of
            // its variants is placed or given up. So dimensions are placed in list order, and
            // every placed one becomes an obstacle for the rest.
            while (allDimensionPositionVariants.Count > 0)
            {
                var dimensionVariants = allDimensionPositionVariants[0];
                int lowestStep = Int32.MaxValue;
                foreach (Dimension1<Vector2> variant in dimensionVariants)
                {
                    lowestStep = System.Math.Min(steps[variant], lowestStep);
                }
                foreach (Dimension1<Vector2> variant in dimensionVariants)
                {
                    int step = steps[variant];
                    // Variants above the list's lowest step wait until the others catch up. Within
                    // one list, candidates therefore move outward at the same pace and nearer
                    // placements win.
                    if (step > lowestStep)
                    {
                        continue;
                    }
                    // Next time, select a higher length.
                    if (++step == (lowestStep + 1))
                    {
                        lowestStep = step;
                    }
                    steps[variant] = step;

                    // A variant that runs out of steps either gets placed at MinimalDistance
                    // without regard to overlap (AddDimensionIfMaxStepIsReached) or causes the
                    // whole dimension to be dropped.
                    if (step >= dimensionBatch.MaxSteps)
                    {
                        if (dimensionBatch.AddDimensionIfMaxStepIsReached)
                        {
                            variant.OutgoingDirection = variant.OutgoingDirection.Normalized*
                                                        dimensionBatch.MinimalDistance;

                            // The bounding box is rebuilt after the length change, so the recorded
                            // obstacle matches the final position.
                            dimensionBoundingBox.Children.Clear();
                            variant.FillBoundingRegion(dimensionBoundingBox);
                            _dimensionBoundings.Add(
                                    dimensionBoundingBox.Children
                                );
                            allDimensionPositionVariants.Remove(dimensionVariants);
                            Dimensions1.Add(variant);
                            break;
                        }
                        else
                        {
                            allDimensionPositionVariants.Remove(dimensionVariants);
                        }
                    }
                    else
                    {
                        // Place the dimension into the scene.
                        dimensionBoundingBox.Children.Clear();
                        variant.FillBoundingRegion(dimensionBoundingBox);

                        // If this variant does not intersect anything
                        // we can use it, move this variant before all
                        // other variants with still lover steps. If
                        // it intersects we try the next variant with the same step.
                        if (variant.OutgoingDirection.IsZero || !Intersects(dimensionBoundingBox, dimensionBatch) &&
                            !IsDimensionOutsideOfView(dimensionBoundingBox))
                        {
                            _dimensionBoundings.Add(
                                    dimensionBoundingBox.Children
                                );
                            allDimensionPositionVariants.Remove(dimensionVariants);
                            Dimensions1.Add(variant);
                            break;
                        }
                        else
                        {
                            // Next step:
                            variant.OutgoingDirection += variant.OutgoingDirection.Normalized*dimensionBatch.Step;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Alters the dimension variants such that only the
        /// best variants for the lowest steps are computed.
        /// </summary>
        /// <param name="allDimensionPositionVariants">Collection of the variants of dimension positions.</param>
        /// <param name="dimensionBatch">The data batch of the variants.</param>
        protected void SelectDimension2Positions(List<List<Dimension2<Vector2>>> allDimensionPositionVariants, 
            DimensionDataBatch<V> dimensionBatch)
        {
            // This works like SelectDimension1Positions, with added duplicate suppression,
            // text-inside spacing and end inversion.
            if (allDimensionPositionVariants.Count == 0)
            {
                return;
            }

            var buffer = new List<PointIntersection<Vector2>>();
            var steps = new Dictionary<IDimension<Vector2>, int>();

            // Compute the directions and initial steps.
            foreach (var dimensionVariants in allDimensionPositionVariants)
            {
                foreach (var variant in dimensionVariants)
                {
                    steps[variant] = 0;
                    if (variant.OutgoingDirection.IsZero)
                    {
                        continue;
                    }
                    // Dimension2 variants are measured from the midpoint of PointA–PointB, so the
                    // initial distance is found along a ray from the middle of the measured
                    // segment.
                    Vector2 variantCenter = variant.PointA + (variant.PointB - variant.PointA)/2;
                    Vector2 normalizedDirection = variant.OutgoingDirection.Normalized;

                    variantCenter.Plus(normalizedDirection * -1e-6);
                    double outgoingDirectionLength = ComputeInitialDimensionDistance(buffer, variant, steps, variantCenter,
                        normalizedDirection, dimensionBatch);

                    variant.OutgoingDirection = normalizedDirection * outgoingDirectionLength;
                }

                // Sort the variants by their outgoing distance and direction.
                dimensionVariants.Sort(CompareDimensions);
            }

            // step on each dimension variants - for all dims at the same rate
            // we try lowest steps first, 1, 2, 3, ..., map steps to dimensions.
            // Here the n:th variant becomes the best fit if it is the first one
            // to reach the lowest step that is not intersected.
            var dimensionBoundingBox =
                new LorsaRa.Math.LinearAlgebra.Geometry.D2.CompoundBoundingRegion();
            while (allDimensionPositionVariants.Count > 0)
            {
                var dimensionVariants = allDimensionPositionVariants[0];
                int lowestStep = Int32.MaxValue;
                foreach (Dimension2<Vector2> variant in dimensionVariants)
                {
                    lowestStep = System.Math.Min(steps[variant], lowestStep);
                }

                foreach (Dimension2<Vector2> variant in dimensionVariants)
                {
                    int step = steps[variant];
                    if (step > lowestStep)
                    {
                        continue;
                    }
                    // Next time, select a higher length.
                    if (++step == (lowestStep + 1))
                    {
                        lowestStep = step;
                    }
                    steps[variant] = step;

                    // Only add if does not exist yet.
                    if (Dimensions2.Contains(variant, new EqualityComparison<Dimension2<Vector2>>(DimensionDataEqual)))
                    {
                        step = 0;
                        allDimensionPositionVariants.Remove(dimensionVariants);
                        break;
                    }

                    // Place the dimension into the scene.
                    dimensionBoundingBox.Children.Clear();
                    variant.FillBoundingRegion(dimensionBoundingBox);

                    // With both intersection tests off there is nothing to collide with, so the
                    // first variant at the lowest step is taken as it is.
                    if (!dimensionBatch.TestDimensionIntersections && !dimensionBatch.TestSceneIntersections ||
                        step >= dimensionBatch.MaxSteps)
                    {                       
                        if (step >= dimensionBatch.MaxSteps)
                        {
                            if (dimensionBatch.AddDimensionIfMaxStepIsReached)
                            {
                                // With the text inside, the fallback distance adds the text node
                                // height, so the text is not drawn on top of the measured
                                // geometry.
                                if (variant.TextInside)
                                {
                                    variant.OutgoingDirection = variant.OutgoingDirection.Normalized *
                                                                (dimensionBatch.MinimalDistance + variant.TextNode.SizeWithContentBox.Height);
                                }
                                else
                                {
                                    variant.OutgoingDirection = variant.OutgoingDirection.Normalized*
                                                                dimensionBatch.MinimalDistance;
                                }
                                Dimensions2.Add(variant);
                                _dimensionBoundings.Add(dimensionBoundingBox.Children);
                            }
                        }
                        else
                        {
                            Dimensions2.Add(variant);

                            _dimensionBoundings.Add(dimensionBoundingBox.Children);
                        }
                        allDimensionPositionVariants.Remove(dimensionVariants);
                        break;
                    }

                    // If this variant does not intersect anything
                    // we can use it, move this variant before all
                    // other variants with still lover steps. If
                    // it intersects we try the next variant with the same step.
                    if (!Intersects(dimensionBoundingBox, dimensionBatch) &&
                        !IsDimensionOutsideOfView(dimensionBoundingBox))
                    {
                        AddValidDimension(allDimensionPositionVariants, dimensionBoundingBox, dimensionVariants, variant);

                        break;
                    }

                    // Inversion search...
                    if (variant.InvertEnds)
                    {
                        variant.InvertEndsTextToRight = !variant.InvertEndsTextToRight;
                        dimensionBoundingBox.Children.Clear();
                        variant.FillBoundingRegion(dimensionBoundingBox);

                        if (!Intersects(dimensionBoundingBox, dimensionBatch))
                        {
                            AddValidDimension(allDimensionPositionVariants, dimensionBoundingBox, dimensionVariants, variant);

                            break;
                        }
                    }

                    // Next step:
                    variant.OutgoingDirection += variant.OutgoingDirection.Normalized*dimensionBatch.Step;
                }
            }
        }

        /// <summary>
        /// Two Dimension2 values count as the same measurement when all of these hold: the texts
        /// are equal, the outgoing directions are parallel (either sign), the squared lengths match
        /// within 1e-6, the measured lines are parallel, and the line centers are offset only along
        /// the outgoing direction. For example, centers (0,0) and (0,5) with direction (0,1) match.
        /// </summary>
        public static bool DimensionDataEqual(Dimension2<Vector2> a, Dimension2<Vector2> b)
        {
            // Text compare.
            if (!String.Equals(a.Value, b.Value))
            {
                return false;
            }

            // Direction compare.
            Vector2 aDir = a.OutgoingDirection.Normalized;
            Vector2 bDir = b.OutgoingDirection.Normalized;
            // Abs of the dot product treats opposite outgoing directions as equal, which lets
            // Distinct gather both sides of one measurement.
            if (!DoubleHelper.Equal(System.Math.Abs(aDir.DotProduct(bDir)), 1, 1e-12))
            {
                return false;
            }

            // Line length compare.
            var aLine = a.PointA - a.PointB;
            var bLine = b.PointA - b.PointB;
            if (!DoubleHelper.Equal(aLine.NormSquared, bLine.NormSquared, 1e-6))
            {
                return false;
            }

            // Parallelness of the line.
            var aVec = aLine.Normalized;
            if (!DoubleHelper.Equal(System.Math.Abs(aVec.DotProduct((b.PointA - b.PointB).Normalized)), 1, 1e-12))
            {
                return false;
            }

            // On same line compare.
            Vector2 aCenter = (a.PointA + a.PointB) / 2.0;
            var bCenter = (b.PointA + b.PointB)/2.0;
            var aBD = aCenter - bCenter;
            // Identical centers always match once the earlier checks pass.
            if (!aBD.IsZero)
            {
                aBD.Normalize();
                return DoubleHelper.Equal(System.Math.Abs(aBD.DotProduct(aDir)), 1, 1e-12);
            }

            return true;
        }

        /// <summary>
        /// Two Dimension1 values count as the same when the texts are equal, the outgoing
        /// directions are parallel (either sign) with the same smallest absolute component, and the
        /// target points agree on that component within 1e-3. For example, directions (0,1) and
        /// (0,-2) both compare X1 of their targets.
        /// </summary>
        public static bool DimensionDataEqual(Dimension1<Vector2> a, Dimension1<Vector2> b)
        {
            // Text compare.
            if (!String.Equals(a.Value, b.Value))
            {
                return false;
            }

            // Direction compare.
            int aMaxComponent = a.OutgoingDirection.AbsMinComponentIndex;
            int bMaxComponent = b.OutgoingDirection.AbsMinComponentIndex;
            if (aMaxComponent != bMaxComponent)
            {
                return false;
            }
            Vector2 aDir = a.OutgoingDirection.Normalized;
            Vector2 bDir = b.OutgoingDirection.Normalized;
            if (!DoubleHelper.Equal(System.Math.Abs(aDir.DotProduct(bDir)), 1, 1e-12))
            {
                return false;
            }

            // Direction endpoint compare.
            if (!DoubleHelper.Equal(a.TargetPoint[aMaxComponent], b.TargetPoint[aMaxComponent], 1e-3))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns if the variant intersects with any
        /// of the boxes in the scene.
        /// </summary>
        protected bool Intersects(IBoundingRegion<Vector2> variantBoundingBox, DimensionDataBatch<V> batch)
        {
            // Scene and dimension obstacles are tested only when the batch enables them.
            if (batch.TestSceneIntersections && Intersects(_sceneBoundings, variantBoundingBox))
            {
                return true;
            }
            if (batch.TestDimensionIntersections && Intersects(_dimensionBoundings, variantBoundingBox))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns if the variant intersects with any
        /// of the boxes in the scene.
        /// </summary>
        protected static bool Intersects(List<IBoundingRegion<Vector2>> sceneBoxes, IBoundingRegion<Vector2> variantBB)
        {
            foreach (IBoundingRegion<Vector2> box in sceneBoxes)
            {
                // Touching within 1e-12 already counts as an intersection.
                if (box.Intersects(variantBB, 1e-12))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the greatest squared distance from the lineStart to
        /// any intersection point or -1.
        /// </summary>
        protected static double IntersectionDistanceSquared(IList<IBoundingRegion<Vector2>> sceneBoxes, Vector2 lineStart, Vector2 lineDirection, List<PointIntersection<Vector2>> buffer)
        {
            // The result is -1 when the ray hits nothing. Otherwise it is the farthest hit, so the
            // dimension clears every box along its path. The buffer is reused between boxes to
            // avoid allocations.
            double lengthSquared = -1;
            foreach (var box in sceneBoxes)
            {
                buffer.Clear();
                // LineTypes.Ray limits hits to the forward side of lineStart.
                box.IntersectionPoints(buffer, lineStart, lineDirection, LineTypes.Ray, MinimalDimension2Length);
                foreach (var point in buffer)
                {
                    double tempLengthSquared = point.Point.DistanceSquared(lineStart);
                    if (tempLengthSquared > lengthSquared)
                    {
                        lengthSquared = tempLengthSquared;
                    }
                }
            }
            return lengthSquared;
        }

        /// <summary>
        /// Fills the scene projection properties with values
        /// of the scene nodes boxes.
        /// </summary>
        protected void FillSceneBoundingRegion()
        {
            // Only SceneNode instances with a non-null oriented box contribute. Other ISceneNode
            // implementations are ignored.
            _sceneBoundingRegion.Children.Clear();
            foreach (ISceneNode<V> node in SceneNodes)
            {
                if (node is SceneNode<V>)
                {
                    var nodeOrBox =
                        (node as SceneNode<V>).CreateOrientedBoundingBox(node.GlobalTransformation);
                    if (nodeOrBox != null)
                    {
                        _sceneBoundingRegion.Include(nodeOrBox);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the bounding region to a 2d bounding region.
        /// </summary>
        protected static IBoundingRegion<Vector2> Convert(object bounding)
        {
            // Only the types listed here are supported, and any other type throws
            // NotSupportedException. 2D regions are returned as they are.
            if (bounding is BoundingBox<Vector3>)
            {
                return Convert(bounding as BoundingBox<Vector3>);
            }
            if (bounding is BoundingSphere<Vector3>)
            {
                return Convert(bounding as BoundingSphere<Vector3>);
            }
            if (bounding is CompoundBoundingRegion<Vector3>)
            {
                return Convert(bounding as CompoundBoundingRegion<Vector3>);
            }
            if (bounding is IBoundingRegion<Vector2>)
            {
                return bounding as LorsaRa.Math.LinearAlgebra.Geometry.IBoundingRegion<LorsaRa.Math.LinearAlgebra.Vector2>;
            }
            if (bounding is LorsaRa.Math.LinearAlgebra.Geometry.OrientedBoundingBox<LorsaRa.Math.LinearAlgebra.Vector3>)
            {
                return Convert(bounding as LorsaRa.Math.LinearAlgebra.Geometry.OrientedBoundingBox<LorsaRa.Math.LinearAlgebra.Vector3>);
            }
            throw new NotSupportedException();
        }

         protected static LorsaRa.Math.LinearAlgebra.Geometry.CompoundBoundingRegion<LorsaRa.Math.LinearAlgebra.Vector2> Convert(LorsaRa.Math.LinearAlgebra.Geometry.CompoundBoundingRegion<LorsaRa.Math.LinearAlgebra.Vector3> br)
        {
            LorsaRa.Math.LinearAlgebra.Geometry.D2.CompoundBoundingRegion cbr = new LorsaRa.Math.LinearAlgebra.Geometry.D2.CompoundBoundingRegion();
            foreach (LorsaRa.Math.LinearAlgebra.Geometry.IBoundingRegion<LorsaRa.Math.LinearAlgebra.Vector3> child in br.Children)
            {
                cbr.Children.Add(Convert(child));
            }
            return cbr;
        }

        protected static BoundingSphere<Vector2> Convert(BoundingSphere<Vector3> bs)
        {
            // Converting to 2D keeps X1 and X2 and drops the third coordinate. The diameter is
            // kept unchanged.
            return new LorsaRa.Math.LinearAlgebra.Geometry.D2.BoundingSphere(new Vector2(bs.Position.X1, bs.Position.X2), bs.Diameter);
        }

        protected static BoundingBox<Vector2> Convert(BoundingBox<Vector3> bb)
        {
            return new LorsaRa.Math.LinearAlgebra.Geometry.D2.BoundingBox(new Vector2(bb.Position.X1, bb.Position.X2), new Vector2(bb.HalfSize.X1, bb.HalfSize.X2));
        }

        protected static OrientedBoundingBox<Vector2> Convert(OrientedBoundingBox<Vector3> bb)
        {
            List<Vector2> points = new List<Vector2>(4);
            foreach (var corner in bb.Corners)
            {
                // The eight projected corners collapse to at most four distinct points when the
                // box is aligned with the drop direction. Duplicates within 1e-12 are merged
                // before the 2D box is fitted.
                points.AddNotContained(corner.X12, VectorEqualityComparer<Vector2>.Comparer1E12Instance);
            }
            return LorsaRa.Math.LinearAlgebra.Geometry.D2.OrientedBoundingBox.FromPoints(points);
        }

        #region Utilities

        public static int CompareDimensions(Dimension2<Vector2> a, Dimension2<Vector2> b)
        {
            Vector2 aDir = a.OutgoingDirection;
            Vector2 bDir = b.OutgoingDirection;

            double aDirLenSq = aDir.NormSquared;
            double bDirLenSq = bDir.NormSquared;
            // Lengths within 10% of the larger squared length count as equal. For example, 100 and
            // 95 tie (tolerance 10), while 100 and 85 do not. Larger lengths sort first.
            if (!DoubleHelper.Equal(aDirLenSq, bDirLenSq, System.Math.Max(aDirLenSq, bDirLenSq)*0.1))
            {
                return bDirLenSq.CompareTo(aDirLenSq);
            }

            // Sorting direction:
            int aMaxComponentIndex = (System.Math.Abs(aDir.X1) > (System.Math.Abs(aDir.X2)*1.5)) ? 0 : 1;
            int bMaxComponentIndex = (System.Math.Abs(bDir.X1) > (System.Math.Abs(bDir.X2)*1.5)) ? 0 : 1;

            // If one dimension is x and other is y, the y one goes first.
            if (aMaxComponentIndex != bMaxComponentIndex)
            {
                // The negation puts index 1 (y-major) before index 0.
                return -aMaxComponentIndex.CompareTo(bMaxComponentIndex);
            }

            // Else we compare the directions by the first non zero.
            int compRes = CompareVectorComponent(aDir, bDir, aMaxComponentIndex);
            if (compRes == 0)
            {
                // When the major components tie, the other component decides.
                compRes = CompareVectorComponent(aDir, bDir, (aMaxComponentIndex == 0) ? 1 : 0);
            }
            return compRes;
        }

        /// <summary>
        /// Returns initial dimension distance for a defined dimension.
        /// </summary>
        private double ComputeInitialDimensionDistance(List<PointIntersection<Vector2>> buffer, IDimension<Vector2> variant, Dictionary<IDimension<Vector2>, int> steps, Vector2 dimensionCenter, Vector2 normalizedDirection, DimensionDataBatch<V> dimensionBatch)
        {
            // Find the start distance for the dimension line.
            double minDimensionDistance = dimensionBatch.MinimalDistance;

            // So, we can extend the variant size so that it do
            // not intersect anything. No need to take into account
            // if the dimension length or its text is greater.
            buffer.Clear();
            double boxDistanceSquared = 0;
            if (dimensionBatch.ComputeInitialDimensionDistance)
            {
                boxDistanceSquared = IntersectionDistanceSquared(_sceneBoundings, dimensionCenter, normalizedDirection, buffer);
            }

            int dimensionSteps = 1;
            if (boxDistanceSquared > 0)
            {
                // From here the variable holds a plain distance, not a squared one.
                boxDistanceSquared = System.Math.Max(System.Math.Sqrt(boxDistanceSquared),
                    dimensionBatch.MinimalDistance);

                // We perform tiny adjustment, so that we can create intersection
                // without actually going through it (preferable).
                boxDistanceSquared -= 1e-15;

                // Example: hit distance 2.5, Step 1, MinimalDistance 1 gives 2.5 − 1e-15, which
                // rounds up to 3 steps and a length of 3. The subtraction keeps an exact multiple
                // such as 3.0 at 3 steps instead of 4.
                dimensionSteps = (int) System.Math.Ceiling(boxDistanceSquared/dimensionBatch.Step);
            }
            // A start at or beyond MaxSteps, or a negative value from an int cast overflow, falls
            // back to one step so the variant still gets stepped and tested.
            if ((dimensionSteps >= dimensionBatch.MaxSteps) || (dimensionSteps < 0))
            {
                dimensionSteps = 1;
            }
            steps[variant] = dimensionSteps;
            return System.Math.Max(minDimensionDistance, dimensionSteps*dimensionBatch.Step);
        }

        private bool IsDimensionOutsideOfView(CompoundBoundingRegion compoundRegion)
        {
            var worldToViewport = LorsaRa.Math.LinearAlgebra.Helper.ToMatrixD2(RenderWindow.SceneViewer2D.WorldToViewport);
            var size = RenderWindow.Host.Size;
            // Boxes are checked in viewport pixels against the host size, with a two-pixel margin
            // on each side.
            int dimensionDistancePixels = 2;

            foreach (var compoundChild in compoundRegion.Children)
            {
                if (compoundChild is BoundingBox)
                {
                    var box = compoundChild as BoundingBox;

                    var p = worldToViewport.TransformPoint(box.MinCorner);
                    if (p.X1 < -dimensionDistancePixels || p.X1 > size.Width + dimensionDistancePixels)
                    {
                        return true;
                    }
                    if (p.X2 < -dimensionDistancePixels || p.X2 > size.Height + dimensionDistancePixels)
                    {
                        return true;
                    }
                    p = worldToViewport.TransformPoint(box.MaxCorner);
                    if (p.X1 < -dimensionDistancePixels || p.X1 > size.Width + dimensionDistancePixels)
                    {
                        return true;
                    }
                    if (p.X2 < -dimensionDistancePixels || p.X2 > size.Height + dimensionDistancePixels)
                    {
                        return true;
                    }
                }
                else if (compoundChild is OrientedBoundingBox)
                {
                    foreach (var corner in (compoundChild as OrientedBoundingBox).Corners)
                    {
                        Vector2 viewportPoint = worldToViewport.TransformPoint(corner);
                        if (viewportPoint.X1 < -dimensionDistancePixels ||
                            viewportPoint.X1 > size.Width + dimensionDistancePixels)
                        {
                            return true;
                        }
                        if (viewportPoint.X2 < -dimensionDistancePixels || viewportPoint.X2 > size.Height + dimensionDistancePixels)
                        {
                            return true;
                        }
                    }
                }
                else if (compoundChild != null)
                {
                    // Region types other than these two are logged and ignored.
                    ApplicationLog.Instance.AddEntry("Unknown bounding type:" + compoundChild.GetType().FullName + ".");
                }
            }
            // Nothing is outside.
            return false;
        }

        private void AddValidDimension(List<List<Dimension2<Vector2>>> allDimensionPositionVariants,
            LorsaRa.Math.LinearAlgebra.Geometry.D2.CompoundBoundingRegion compoundRegion, List<Dimension2<Vector2>> dimensionVariants,
            Dimension2<Vector2> variant)
        {
            // The accepted region's children become obstacles for later dimensions, and this
            // dimension's list leaves the queue.
            Dimensions2.Add(variant);
            _dimensionBoundings.AddRange(compoundRegion.Children);
            allDimensionPositionVariants.Remove(dimensionVariants);
        }

        private static int CompareVectorComponent(Vector2 dirA, Vector2 dirB, int aMaxComponent)
        {
            double aDirComp, bDirComp, aDirAbs, bDirAbs;
            if (aMaxComponent == 0)
            {
                aDirComp = dirA.X1;
                bDirComp = dirB.X1;
                aDirAbs = System.Math.Abs(dirA.X1);
                bDirAbs = System.Math.Abs(dirB.X1);
            }
            else
            {
                aDirComp = dirA.X2;
                bDirComp = dirB.X2;
                aDirAbs = System.Math.Abs(dirA.X2);
                bDirAbs = System.Math.Abs(dirB.X2);
            }

            // If they are rotated in reverse direction. I.e.
            // "<-- A" and "<---B", we return B first,
            // because it is "too short" to write
            // its name inside.
            if (DoubleHelper.Equal(aDirAbs, bDirAbs, System.Math.Max(aDirAbs, bDirAbs) * 0.1) &&
                System.Math.Sign(aDirComp) != System.Math.Sign(bDirComp))
            {
                return System.Math.Sign(bDirComp);
            }

            // Otherwise just compare components.
            return aDirAbs.CompareTo(bDirAbs);
        }
        #endregion

        #endregion

        #endregion
    }
}
