/*
 * Places Count clones of the template one after another, transforming the clone with index i by
 * CreateTransformation(Step * i), so subclasses decide where the line runs. Changing Step or Count
 * is answered with Regenerate. Both values are serialized and read back by Activator under their
 * property names.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Modelling.Scene.Nodes.Factories
{
    public abstract class LineNodeFactory<V> : SceneNodeFactory<V> where V : struct, IVector<V, double>
    {
        public static IProperty StepProperty;
        public static IProperty CountProperty;

        static LineNodeFactory()
        {
            StepProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<LineNodeFactory<V>>(nameof(Step), true, false, new ResourceValue<string>("Step"));
            CountProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<LineNodeFactory<V>>(nameof(Count), true, false, new ResourceValue<string>("Count"));
        }

        /// <summary>
        /// These defaults produce a single child at offset zero.
        /// </summary>
        protected LineNodeFactory()
        {
            _count = 1;
            _step = 1.0;
        }

        public double Step
        {
            get => _step;
            set
            {
                // Step must be strictly positive, unlike the grid steps, which accept zero.
                ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.GreaterThan, nameof(Step));
                SetValue(nameof(Step), value != _step, value, ref _step);
            }
        }

        public int Count
        {
            get => _count;
            set
            {
                ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterThan, nameof(Count));
                SetValue(nameof(Count), value != _count, value, ref _count);
            }
        }

        public override System.Collections.Generic.IEnumerable<IProperty> AvailableProperties => LorsaRa.Common.Collections.Helper.Concat(base.AvailableProperties, StepProperty, CountProperty);

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            
            data.AddValueType(_count, nameof(Count));
            data.AddValueType(_step, nameof(Step));
        }

        /// <summary>
        /// Nothing is generated for a non-positive step or count. Otherwise offsets grow linearly,
        /// so Step 2.5 and Count 3 give clones at 0, 2.5 and 5.
        /// </summary>
        protected override void DoRegenerate()
        {
            if (Step <= 0.0 || Count <= 0)
            {
                return;
            }
            
            Children.TryEnsureCapacity(this.Count);
            
            var context = new SceneNodeCloningContext(false, false);

            for (var ii = 0; ii < this.Count; ii++)
            {
                var clone = CloneTemplate(context);
                // Each clone is transformed by its own offset; the first clone gets offset zero.
                clone.Transform(CreateTransformation(Step * ii));
                
                Children.Add(clone);
            }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Step) || propertyName == nameof(Count))
            {
                Regenerate();
            }
        }

        /// <summary>
        /// Maps a distance along the line to the transformation applied to one clone.
        /// </summary>
        protected abstract ITransformation<V, double> CreateTransformation(double offset);
        
        private int _count;
        private double _step;
        
        public abstract class Activator : SceneNodeFactory<V>.Activator
        {
            protected Activator()
            {
            }
            
            /// <summary>
            /// Unlike the grid activator, this one assigns values through the public setters, so
            /// stored values pass through their range checks and are unboxed from int and double.
            /// Step is assigned before Count.
            /// </summary>
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                
                (item as LineNodeFactory<V>).Step  = (double) data.GetPropertyValue(nameof(Step));
                (item as LineNodeFactory<V>).Count  = (int) data.GetPropertyValue(nameof(Count));
            }
        }
    }
}
