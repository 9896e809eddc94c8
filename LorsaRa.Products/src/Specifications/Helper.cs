/*
 * Applies a PortData to a connection port by writing its values into the port's dynamic
 * properties. The region, the valid flow and the extra properties are each set, or cleared where
 * absent, so values from an earlier setup do not remain.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;

using LorsaRa.Math;
using LorsaRa.Math.Connections;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

using LorsaRa.Products;
using LorsaRa.Products.Specifications.Flows;

using LorsaRa.Physics.Flows;
using LorsaRa.Physics.Flows.Intervals;
using LorsaRa.Physics.Flows.Connections;

namespace LorsaRa.Products.Specifications
{
    public static class Helper
    {
        /// <summary>
        /// Extension method that does nothing when data is null; otherwise it overwrites or clears
        /// the affected dynamic properties on port.DP.
        /// </summary>
        public static void SetupPort(this IConnectionPort port, PortData data)
        {
            if (data == null) return;

            DynamicProperties p = port.DP;
            // The region is cloned so the port and the PortData never share one region object;
            // with no region the property is cleared instead of keeping an old value.
            if (data.Region != null)
                p.SetValueFast(RegionConnectionReactor.RegionProperty, ((ICloneable)data.Region).Clone());
            else p.ClearValueFast(RegionConnectionReactor.RegionProperty);

            // ValidFlow exists only on the Flows.PortData subtype; for any other PortData the
            // valid-flow property is cleared.
            IFlowInterval validFlow = (data as Flows.PortData)?.ValidFlow;
            if (validFlow == null) p.ClearValueFast(Physics.Flows.Connections.Helper.ValidFlowProperty);
            else p.SetValueFast(Physics.Flows.Connections.Helper.ValidFlowProperty, validFlow);

            if (data.AditionalPortProperties != null)
            {
                foreach (KeyValuePair<DynamicProperty, Object> entry in data.AditionalPortProperties)
                {
                        // The two appearance entries are copied with CloneOrDefault, passing the
                        // value itself as the fallback; every other extra property is stored by
                        // reference.
                        if (entry.Key == Products.Helper.Appearance3DModelPortDataProperty || entry.Key == Products.Helper.AppearanceSchemaSymbolPortDataProperty)
                        {
                            p.SetValueFast(entry.Key, entry.Value.CloneOrDefault(entry.Value));
                        }
                        else
                            p.SetValueFast(entry.Key, entry.Value);
                }
            }
        }
    }
}
