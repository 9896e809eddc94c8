/*
 * Represents a set of per-property numeric ranges for a material, held as children of a
 * containment group combined with And, and merges two such sets. Intersects walks the argument's
 * children first, narrowing each property both sets share, then appends the receiver's remaining
 * properties. The result covers every property either set constrains, with shared ones tightened.
 * A nested activator rebuilds an empty instance during deserialization.
 */
using System;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.IO;
using LorsaRa.Common.XML;
using LorsaRa.Math;

namespace LorsaRa.Physics.Materials.Intervals
{
    public class MaterialInterval : ContainmentGroup<DynamicProperties>, IMaterialInterval
    {
        #region Static Fields
        public static readonly MaterialInterval Empty = new MaterialInterval();
        #endregion

        #region Construction
        public MaterialInterval():
            base(LogicalMultaryOperators.And, null)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new interval and leaves both inputs unchanged. Example: this {T:[0,10]} with
        /// argument {T:[5,20], P:[1,2]} gives {T: Interval&lt;double&gt;.Intersect([0,10],[5,20]),
        /// P: clone of [1,2]}.
        /// </summary>
        public IMaterialInterval Intersects(IMaterialInterval interval)
        {
            var mi = interval as MaterialInterval;
            // A null argument also fails this test, so it raises ArgumentException rather than a
            // null reference error.
            if (!(interval is MaterialInterval)) throw new ArgumentException("Only MaterialInterval is supported.");

            var cs = new MaterialInterval();
            foreach (var i in mi.Children)
            {
                var pvc = i as PropertyValueContainment<DynamicProperties, double>;
                if (pvc != null)
                {
                    // Only the first child of this group with an equal property is matched.
                    var p = Children.FirstOrDefault(c => c is PropertyValueContainment<DynamicProperties, double> && (c as PropertyValueContainment<DynamicProperties, double>).Property.Equals(pvc.Property)) as PropertyValueContainment<DynamicProperties, double>;
                    if (p != null)
                    {
                        if (p.Containment is IInterval<double> && pvc.Containment is IInterval<double>)
                        {
                            cs.Children.Add(new PropertyValueContainment<DynamicProperties, double>(pvc.Property, Interval<double>.Intersect((p.Containment as IInterval<double>), (pvc.Containment as IInterval<double>))));
                        }
                        else throw new NotSupportedException("Only IInterval<double> is supported.");
                    }
                    else cs.Children.Add(pvc.Clone() as IContainment<DynamicProperties>);
                }
                else throw new NotSupportedException("Only PropertyValueContainment<IMaterial, double> children are supported");
            }

            // The query is deferred and re-reads cs.Children on each Any call, so children added
            // in the loop below are seen too, and a property repeated in this group is copied only
            // once.
            var pcs = cs.Children.Where(pc => pc is PropertyValueContainment<DynamicProperties, double>).Cast<PropertyValueContainment<DynamicProperties, double>>();
            foreach (var c in Children)
            {
                var pvc = c as PropertyValueContainment<DynamicProperties, double>;
                if (pvc != null)
                {
                    if (!pcs.Any(pc => pc.Property.Equals(pvc.Property)))
                    {
                        cs.Children.Add(pvc.Clone() as IContainment<DynamicProperties>);
                    }
                }
                else throw new NotSupportedException("Only PropertyValueContainment<IMaterial, double> children are supported");
            }
            return cs;
        }
        #endregion

        #region Overrides
        #endregion

        #region Subclasses - Activator

        public class Activator : ContainmentGroup<DynamicProperties>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new MaterialInterval();
            }
        }

        #endregion
    }
}
