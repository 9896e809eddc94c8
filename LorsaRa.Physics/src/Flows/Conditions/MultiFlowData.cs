/*
 * Keeps one IOneFlowData per flow tag, so several conditions can share one data object and each
 * reads its own entry. It subscribes to its dictionary under the "MultiData" tag. As indexed-item
 * changes arrive, it subscribes added entries and unsubscribes removed ones, so changes inside
 * entries also reach its listeners. A clone gets a copied dictionary and redoes these
 * subscriptions for the objects it now holds.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Math;
using LorsaRa.Physics.Flows.Characteristics.Pressure;
using LorsaRa.Physics.Flows.Connections;
using LorsaRa.Physics.Flows.Intervals;
using LorsaRa.Physics.Materials.Intervals;
using System;
using System.Collections.Generic;

namespace LorsaRa.Physics.Flows.Conditions
{
    public class MultiFlowData : NotifyPropertyChange, IMultiFlowData
    {
        #region Ctors
        public  MultiFlowData()
        {
            _multiData = new Dictionary<String, IOneFlowData>();

            RegisterMultiDataChanges();
        }
        #endregion

        #region IMultiFlowData
        public IDictionary<String, IOneFlowData> MultiData
        {
            get { return _multiData; }
        }
        #endregion

        #region ICloneable
        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as MultiFlowData;

            clone._multiData = Common.Collections.Helper.Clone(_multiData);
            // Subscribes the clone to each entry it now holds and then to its dictionary, giving
            // it the same subscriptions the change handler keeps for the original.
            clone.RegisterAllOneFlowDataChanges();
            
            clone.RegisterMultiDataChanges();

            return clone;
        }
        #endregion

        #region Notify Changes
        protected override void OnSubChanged(Object sender, EventArgs e, Object data)
        {
            base.OnSubChanged(sender, e, data);

            if ((String)data == "MultiData")
            {
                // Only dictionary edits are handled past this point; any other notification under
                // this tag gets just the base handling above.
                var indexedItemsArgs = e as IndexedItemsChangedEventArgs<String>;

                if (indexedItemsArgs == null)
                    return;

                // A reset carries no per-item old and new values, so every current entry is
                // subscribed again.
                if (indexedItemsArgs.Change == ItemsChanges.Reset)
                {
                    RegisterAllOneFlowDataChanges();
                    return;
                }

                // A replaced value carries both NewValue and OldValue, so one change can subscribe
                // the new entry and unsubscribe the old one.
                if (indexedItemsArgs.NewValue is IOneFlowData)
                    RegisterSubChange(true, indexedItemsArgs.NewValue, "MultiData");
                if (indexedItemsArgs.OldValue is IOneFlowData)
                    RegisterSubChange(false, indexedItemsArgs.OldValue, "MultiData");
            }
        }

        private void RegisterMultiDataChanges()
        {
            RegisterSubChange(true, _multiData, "MultiData");
        }

        private void RegisterAllOneFlowDataChanges()
        {
            foreach (var mData in _multiData.Values)
                RegisterSubChange(true, mData, "MultiData");
        }
        #endregion

        #region Instance fields
        private Dictionary<String, IOneFlowData> _multiData;
        #endregion
    }
}
