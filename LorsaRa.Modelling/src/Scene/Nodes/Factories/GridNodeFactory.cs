/*
 * Lays out copies of a template scene node in a grid of WidthCount by DepthCount cells, spaced
 * WidthStep and DepthStep apart. Subclasses decide through CreateTransformation how each pair of
 * offsets becomes a transformation. A change to a count, step or direction is answered with
 * Regenerate. The regeneration hooks share cached state: PrepareRegeneration snapshots the current
 * children and invalid indexes, DoRegenerate clones, places and prunes children, and
 * AfterRegeneration compares against the snapshot to carry IsEnabled and IsVisible over. Deploy
 * picks counts and steps to fit an area, while Explode, ToRows and ToColumns turn the grid into
 * standalone nodes or smaller grids.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes.Factories
{
    public abstract class GridNodeFactory<V> : SceneNodeFactory<V> where V : struct, IVector<V, double>
    {
        /// <summary>
        /// Property descriptors are built once per closed generic type by the static constructor
        /// and are listed in AvailableProperties.
        /// </summary>
        public static readonly IProperty ItemRotationProperty;
        public static readonly IProperty WidthCountProperty;
        public static readonly IProperty DepthCountProperty;
        public static readonly IProperty WidthStepProperty;
        public static readonly IProperty DepthStepProperty;
        
        static GridNodeFactory()
        {
            // These are resource keys for the display groups: the two counts share one group, the
            // two steps share another, and the item rotation gets a third.
            var group0 = new ResourceValue<string>("Group_GridNodeFactoryCountProperties");
            var group1 = new ResourceValue<string>("Group_GridNodeFactoryStepProperties");
            var group2 = new ResourceValue<string>("Group_GridNodeFactoryProperties");

            // Each descriptor is created from the member name and a display-name resource key,
            // then placed in its group through Metadata.Group.
            var prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>(nameof(GridNodeFactory<V>.WidthCount), true, false, new ResourceValue<string>("GridNodeFactory_WidthCount"));
            WidthCountProperty = prop;
            Metadata.Group.SetValue(prop.Metadata, group0, null, null);
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>(nameof(GridNodeFactory<V>.DepthCount), true, false, new ResourceValue<string>("GridNodeFactory_DepthCount"));
            DepthCountProperty = prop;
            Metadata.Group.SetValue(prop.Metadata, group0, null, null);
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>(nameof(GridNodeFactory<V>.WidthStep), true, false, new ResourceValue<string>("GridNodeFactory_WidthStep"));
            WidthStepProperty = prop;
            Metadata.Group.SetValue(prop.Metadata, group1, null, null);
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>(nameof(GridNodeFactory<V>.DepthStep), true, false, new ResourceValue<string>("GridNodeFactory_DepthStep"));
            DepthStepProperty = prop;
            Metadata.Group.SetValue(prop.Metadata, group1, null, null);
            prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<GridNodeFactory<V>>(nameof(GridNodeFactory<V>.ItemRotation), true, false, new ResourceValue<string>("Rotation"));
            ItemRotationProperty = prop;
            Metadata.Group.SetValue(prop.Metadata, group2, null, null);
        }
        
        /// <summary>
        /// Directions come from the subclass, and counts and steps start at 1, which gives a single
        /// child at offset zero until they are changed.
        /// </summary>
        protected GridNodeFactory(V widthDirection, V depthDirection)
        {
            _widthDirection = widthDirection;
            _depthDirection = depthDirection;
            
            _widthCount = 1;
            _depthCount = 1;
            _widthStep = 1;
            _depthStep = 1;
        }
        
        public int WidthCount
        {
            get => _widthCount;
            set
            {
                // Counts must be at least 1, and only a value that differs from the current one is
                // flagged as a change.
                ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan, nameof(WidthCount));
                SetValue(nameof(WidthCount), value != _widthCount, value, ref _widthCount);
            }
        }

        public int DepthCount
        {
            get => _depthCount;
            set
            {
                ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan, nameof(DepthCount));
                SetValue(nameof(DepthCount), value != _depthCount, value, ref _depthCount);
            }
        }
        
        public double WidthStep
        {
            get => _widthStep;
            set
            {
                // Zero is accepted for a step and stacks every item on that axis at the same
                // offset; negative steps are rejected.
                ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterOrEqual, nameof(WidthStep));
                SetValue(nameof(WidthStep), value != _widthStep, value, ref _widthStep);
            }
        }

        public double DepthStep
        {
            get => _depthStep;
            set
            {
                ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterOrEqual, nameof(DepthStep));
                SetValue(nameof(DepthStep), value != _depthStep, value, ref _depthStep);
            }
        }

        /// <summary>
        /// The width direction has no setter. The depth direction compares with Equals, so
        /// assigning an identical vector is not flagged as a change.
        /// </summary>
        public V WidthDirection => _widthDirection;
        public V DepthDirection { get => _depthDirection; set => SetValue(nameof(DepthDirection), !_depthDirection.Equals(value), value, ref _depthDirection); }

        /// <summary>
        /// This rotation is applied to every child on top of its cell translation; changing it is
        /// handled by RotateItems rather than by a full regeneration.
        /// </summary>
        public ITransformation<V, double> ItemRotation
        {
            get => _itemRotation;
            set => SetValue(nameof(ItemRotation), value, ref _itemRotation);
        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller that modifies it changes what is
        /// serialized and what AfterRegeneration compares; PrepareRegeneration empties it before
        /// each regeneration.
        /// </summary>
        public List<int> InvalidIndexes => _invalidIndexes;

        public override IEnumerable<IProperty> AvailableProperties => LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, WidthCountProperty, DepthCountProperty,
            WidthStepProperty, DepthStepProperty, ItemRotationProperty);

        /// <summary>
        /// When true, AfterRegeneration skips copying IsEnabled and IsVisible from the previous
        /// children to the new ones.
        /// </summary>
        public bool ForgetPropertiesOnRegeneration { get; set; }
        
        /// <summary>
        /// Writes every grid setting under its property name; Activator.FillProperties reads the
        /// same names back.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            
            data.AddValueType(_widthCount, nameof(WidthCount));
            data.AddValueType(_depthCount, nameof(DepthCount));
            data.AddValueType(_widthStep, nameof(WidthStep));
            data.AddValueType(_depthStep, nameof(DepthStep));
            data.AddValueType(_widthDirection, nameof(WidthDirection));
            data.AddValueType(_depthDirection, nameof(DepthDirection));
            data.Add(_itemRotation, nameof(ItemRotation));
            data.AddArray(_invalidIndexes, nameof(InvalidIndexes));
        }

        /// <summary>
        /// Forces ForgetPropertiesOnRegeneration on while the new layout is generated, because the
        /// old enabled and visible states belonged to the old layout, then puts the caller's
        /// setting back.
        /// </summary>
        public void Deploy(int count, Size2 size, Size2 itemSize)
        {
            var oldForget = ForgetPropertiesOnRegeneration;
            ForgetPropertiesOnRegeneration = true;
            
            DoDeploy(count, size, itemSize);
            Regenerate();
            
            ForgetPropertiesOnRegeneration = oldForget;
        }

        /// <summary>
        /// Returns standalone copies of the current children. Each copy gets the transformation
        /// that Helper.Transformation computes from the child and this factory's Parent, and loses
        /// its generated mark recursively; the factory and its own children are left as they are.
        /// </summary>
        public ISceneNode<V>[] Explode()
        {
            var count = Children.Count;
            var ret = new ISceneNode<V>[count];
            
            for (var ii = 0; ii < count; ii++)
            {
                var child = Children[ii].Clone() as ISceneNode<V>;
                child.Transformation = Helper.Transformation(Children[ii], Parent);
                child.SetIsGeneratedRecursively(false);
                
                ret[ii] = child;
            }

            return ret;
        }

        /// <summary>
        /// Splits the grid into DepthCount one-row clones. Row k is shifted by DepthStep times k,
        /// and that shift is prepended to the clone's own transformation. For DepthCount 3 and
        /// DepthStep 2 the shifts are 0, 2 and 4; row 0 keeps the original transformation
        /// untouched.
        /// </summary>
        public virtual GridNodeFactory<V>[] ToRows()
        {
            var rows = new GridNodeFactory<V>[DepthCount];

            for (var rowIdx = 0; rowIdx < DepthCount; rowIdx++)
            {
                var row = Clone() as GridNodeFactory<V>;
                row.DepthCount = 1;

                if (rowIdx > 0)
                {
                    row.Transformation = row.Transformation.Prepend(CreateTransformation(0.0, DepthStep * rowIdx));
                }

                rows[rowIdx] = row;
            }

            return rows;
        }

        /// <summary>
        /// This is the same split along the width: WidthCount one-column clones, with column k
        /// shifted by WidthStep times k.
        /// </summary>
        public virtual GridNodeFactory<V>[] ToColumns()
        {
            var cols = new GridNodeFactory<V>[WidthCount];

            for (var colIdx = 0; colIdx < WidthCount; colIdx++)
            {
                var col = Clone() as GridNodeFactory<V>;
                col.WidthCount = 1;

                if (colIdx > 0)
                {
                    col.Transformation = col.Transformation.Prepend(CreateTransformation(WidthStep * colIdx, 0.0));
                }

                cols[colIdx] = col;
            }

            return cols;
        }

        /// <summary>
        /// Chooses counts and steps so that count items fill an area of the given size. It returns
        /// without changes when there is no template, nothing to place or a zero area.
        /// </summary>
        protected void DoDeploy(int count, Size2 size, Size2 itemSize, bool withPadding = false)
        {
            if (this.Template == null || count <= 0 || size == Size2.Zero)
            {
                return;
            }

            // The starting grid matches the area's aspect, so widthCount over depthCount roughly
            // equals width over height. For 10 items in 200 by 100, the square roots of 20 and 5
            // truncate to 4 and 2.
            var widthCount = (int) System.Math.Sqrt(count * size.Width / size.Height);

            if (widthCount == 0)
            {
                widthCount = 1;
            }

            var depthCount = (int) System.Math.Sqrt(count * size.Height / size.Width);

            if (depthCount == 0)
            {
                depthCount = 1;
            }

            // Grows the grid until all items fit. It first tries adding one line to the smaller
            // count, which means depth when width is larger and width otherwise. With 4 by 2 for
            // 10 items, 4 by 3 holds 12 and ends the loop. If one line is not enough, the side
            // matching the area's longer dimension grows.
            while (widthCount * depthCount < count)
            {
                if (widthCount > depthCount)
                {
                    if (widthCount * (depthCount + 1) >= count)
                    {
                        depthCount++;
                        continue;
                    }
                }
                else
                {
                    if ((widthCount + 1) * depthCount >= count)
                    {
                        widthCount++;
                        continue;
                    }
                }

                if (size.Width > size.Height)
                {
                    widthCount++;
                }
                else
                {
                    depthCount++;
                }
            }
            
            // Then shrinks any side whose items would reach or exceed the area, growing the other
            // side to keep room for count items.
            ComputeWidthAndDepthCount(ref widthCount, ref depthCount, count, itemSize, size);

            var stepX = 1.0;
            var stepY = 1.0;
            
            // With padding, each item gets an equal cell of size divided by count. Without
            // padding, the first item starts at the edge and the last ends flush at the far edge.
            // For example, 200 wide with items 60 wide and 3 across gives (200 - 60) / 2 = 70. An
            // axis with a single item keeps step 1.
            if (withPadding)
            {
                stepX = RoundValue(size.Width / widthCount);
                stepY = RoundValue(size.Height / depthCount);
            }
            else
            {
                if (widthCount > 1)
                {
                    stepX = RoundValue((size.Width - itemSize.Width) / (widthCount - 1));
                }

                if (depthCount > 1)
                {
                    stepY = RoundValue((size.Height - itemSize.Height) / (depthCount - 1));
                }
            }

            // SkipRegeneration is raised around the four assignments, each of which
            // DoOnPropertyChanged would answer with Regenerate. The previous value is restored in
            // finally even if a setter's validation throws, and Deploy regenerates once
            // afterwards.
            var oldSkip = this.SkipRegeneration;
            SkipRegeneration = true;

            try
            {
                WidthStep = stepX;
                DepthStep = stepY;

                WidthCount = widthCount;
                DepthCount = depthCount;
            }
            finally
            {
                SkipRegeneration = oldSkip;
            }
        }

        /// <summary>
        /// Moves the last generation's invalid indexes into _invalidIndexesCache and snapshots the
        /// current children, so AfterRegeneration can compare old and new; the live invalid list
        /// starts empty for the new generation.
        /// </summary>
        protected override bool PrepareRegeneration()
        {
            _invalidIndexesCache.Clear();
            
            _invalidIndexesCache.AddRange(_invalidIndexes);
            _invalidIndexes.Clear();
            
            _childrenCache.Clear();
            _childrenCache.AddRange(Children);

            return base.PrepareRegeneration();
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Layout settings trigger a full regeneration, while a rotation change goes to
            // RotateItems together with the old and new values from the notification.
            if (propertyName == nameof(WidthCount) || propertyName == nameof(DepthCount) || propertyName == nameof(WidthStep) || propertyName == nameof(DepthStep) ||
                propertyName == nameof(DepthDirection) || propertyName == nameof(WidthDirection))
            {
                Regenerate();
            }
            else if (propertyName == nameof(ItemRotation))
            {
                RotateItems(oldValue as ITransformation<V, double>, newValue as ITransformation<V, double>);
            }
        }
        
        /// <summary>
        /// Order matters here. Transformations are assigned by cell index, so children are placed
        /// before RemoveInvalidChildren can change the count. Removing first would make
        /// UpdateChildrenTransformations skip placement whenever fewer children than cells remain.
        /// </summary>
        protected override void DoRegenerate()
        {
            GenerateChildren();
            UpdateChildrenTransformations();
            
            RemoveInvalidChildren();
        }

        /// <summary>
        /// By default no children are removed; subclasses override this hook.
        /// </summary>
        protected virtual void RemoveInvalidChildren()
        {
        }

        /// <summary>
        /// Appends one template clone per cell, WidthCount times DepthCount in all; their positions
        /// are set afterwards by UpdateChildrenTransformations.
        /// </summary>
        protected virtual void GenerateChildren()
        {
            var widthCount = WidthCount;
            var depthCount = DepthCount;
            var count = widthCount * depthCount;

            Children.TryEnsureCapacity(count);
            
            var context = new SceneNodeCloningContext(false, false);

            for (var ii = 0; ii < count; ii++)
            {
                Children.Add(CloneTemplate(context));
            }
        }

        protected virtual void UpdateChildrenTransformations()
        {
            // Runs only when every cell has a child, because childIndex indexes children without
            // bounds checks.
            if (Children.Count >= WidthCount * DepthCount)
            {
                var x = 0.0;
                var y = 0.0;
                var childIndex = 0;

                // Cells are visited column by column, so child i sits at width index i /
                // DepthCount and depth index i % DepthCount. With DepthCount 3, child 4 sits at
                // width 1, depth 1, which is offset (WidthStep, DepthStep).
                for (var ii = 0; ii < WidthCount; ii++)
                {
                    y = 0.0;
                
                    for (var jj = 0; jj < DepthCount; jj++)
                    {
                        // The cell translation from CreateTransformation is combined with
                        // ItemRotation through AppendIfNotNull.
                        Children[childIndex].Transformation = ItemRotation.AppendIfNotNull(CreateTransformation(x, y));

                        y += _depthStep;
                        childIndex++;
                    }

                    x += _widthStep;
                }
            }
        }

        /// <summary>
        /// Maps a width offset x and a depth offset y to a transformation; subclasses decide how
        /// the offsets relate to the two directions.
        /// </summary>
        public abstract ITransformation<V, double> CreateTransformation(double x, double y);
        
        /// <summary>
        /// Gives the clone its own copy of the invalid indexes and fresh empty caches, so
        /// regenerating the clone or the original never touches the other's lists.
        /// </summary>
        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as GridNodeFactory<V>;
            clone._invalidIndexes = new List<int>(_invalidIndexes);
            clone._invalidIndexesCache = new List<int>();
            clone._childrenCache = new List<ISceneNode<V>>();

            return clone;
        }
        
        /// <summary>
        /// Copies IsEnabled and IsVisible index by index only when properties are not being
        /// forgotten, the child count is unchanged and the invalid indexes match the previous
        /// generation; otherwise the same index could refer to a different cell.
        /// </summary>
        protected override void AfterRegeneration()
        {
            base.AfterRegeneration();

            if (!this.ForgetPropertiesOnRegeneration && _childrenCache.Count == Children.Count)
            {
                if (_invalidIndexes.AreEqual(_invalidIndexesCache, (a, b) => a == b, true))
                {
                    for (var ii = 0; ii < _childrenCache.Count; ii++)
                    {
                        var oldChild = _childrenCache[ii];
                        var newChild = Children[ii];
                        
                        newChild.IsEnabled = oldChild.IsEnabled;
                        newChild.IsVisible = oldChild.IsVisible;
                    }
                }
            }

            // The caches are emptied in every case, so old children do not stay referenced until
            // the next regeneration.
            _childrenCache.Clear();
            _invalidIndexesCache.Clear();
        }

        /// <summary>
        /// Truncates toward zero to a multiple of 0.05, or of 0.01 below 0.3, or of 0.005 below
        /// 0.1. For example, 1.234 becomes 1.2 and 0.237 becomes 0.23. The epsilon stops a quotient
        /// that lands just below a whole number through floating error from losing one step.
        /// </summary>
        protected static double RoundValue(double value)
        {
            var epsilon = 1e-10;
            var roundValue = 0.05;

            if (value < 0.1)
            {
                roundValue = 0.005;
            }
            else if (value < 0.3)
            {
                roundValue = 0.01;
            }

            return roundValue * (int) (value / roundValue + epsilon);
        }

        /// <summary>
        /// When an old rotation exists, its inverse is combined with each child's transformation to
        /// take that rotation out before ItemRotation, the current value, is applied. With no old
        /// rotation, ItemRotation is simply applied on top of the current transformation.
        /// </summary>
        private void RotateItems(ITransformation<V, double> oldRotation, ITransformation<V, double> newRotation)
        {
            if (oldRotation != null)
            {
                var invOldRotation = oldRotation.Inverse;
                
                foreach (var child in this.Children)
                {
                    child.Transformation = ItemRotation.AppendIfNotNull(invOldRotation.Append(child.Transformation));
                }
            }
            else
            {
                foreach (var child in this.Children)
                {
                    child.Transformation = ItemRotation.AppendIfNotNull(child.Transformation);
                }
            }
        }

        /// <summary>
        /// Both loops test with &gt;=, so a side whose items exactly fill the area also shrinks.
        /// For 10 items in 200 by 100 starting at 4 by 3 with 60 by 20 items, 4 times 60 is 240, so
        /// width drops to 3 and depth rises to 4 to hold 10. Then 4 times 20 is 80, so depth stays
        /// and the result is 3 by 4.
        /// </summary>
        private static void ComputeWidthAndDepthCount(ref int widthCount, ref int depthCount, int count, Size2 itemSize, Size2 usableArea)
        {
            while (widthCount * itemSize.Width >= usableArea.Width)
            {
                // At one column nothing more can be removed, so only depth grows to hold count,
                // and the loop ends even if the item still does not fit.
                if (widthCount == 1)
                {
                    while (widthCount * depthCount < count)
                    {
                        depthCount++;
                    }
                    
                    break;
                }
                else
                {
                    widthCount--;
                    
                    while (widthCount * depthCount < count)
                    {
                        depthCount++;
                    }
                }
            }

            while (depthCount * itemSize.Height >= usableArea.Height)
            {
                if (depthCount == 1)
                {
                    while (widthCount * depthCount < count)
                    {
                        widthCount++;
                    }
                    
                    break;
                }
                else
                {
                    depthCount--;
                    
                    while (widthCount * depthCount < count)
                    {
                        widthCount++;
                    }
                }
            }
        }

        private int _widthCount;
        private int _depthCount;
        private double _widthStep;
        private double _depthStep;
        
        private V _widthDirection;
        private V _depthDirection;

        private ITransformation<V, double> _itemRotation;

        /// <summary>
        /// Indexes of invalid cells for the current generation; they are serialized and restored
        /// with the factory.
        /// </summary>
        private List<int> _invalidIndexes = new List<int>();
        /// <summary>
        /// Hold the previous generation's invalid indexes and children, filled in
        /// PrepareRegeneration and cleared in AfterRegeneration.
        /// </summary>
        private List<int> _invalidIndexesCache = new List<int>();
        private List<ISceneNode<V>> _childrenCache = new List<ISceneNode<V>>();
        
        public abstract class Activator : SceneNodeFactory<V>.Activator
        {
            protected Activator()
            {
            }

            /// <summary>
            /// Assigns fields directly, bypassing setter validation and change notifications, so
            /// loading starts no regeneration. The casts for counts, steps and the list expect
            /// stored values of exactly those types. A direction is assigned only when the stored
            /// value is a V; otherwise the value passed to the constructor stays.
            /// </summary>
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var gridItem = item as GridNodeFactory<V>;

                gridItem._widthCount        = (int) data.GetPropertyValue(nameof(WidthCount));
                gridItem._depthCount        = (int) data.GetPropertyValue(nameof(DepthCount));

                gridItem._widthStep         = (double) data.GetPropertyValue(nameof(WidthStep));
                gridItem._depthStep         = (double) data.GetPropertyValue(nameof(DepthStep));

                gridItem._itemRotation      = (ITransformation<V, double>) data.GetPropertyValue(nameof(ItemRotation));

                gridItem._invalidIndexes    = (List<int>) data.GetPropertyValue(nameof(InvalidIndexes));

                var value                   = data.GetPropertyValue(nameof(WidthDirection));

                if (value is V)
                {
                    gridItem._widthDirection = (V) value;
                }

                value = data.GetPropertyValue(nameof(DepthDirection));

                if (value is V)
                {
                    gridItem._depthDirection = (V) value;
                }
            }
        }
    }
}
