/*
 * Base for conditions that check one flow among several that share an IMultiFlowData. The tag
 * given as dataId both selects the connection path for that flow and is the key of its entry in
 * MultiData. The entry is looked up on first use and cached until MultiFlowData changes or the
 * object is cloned. IsSatisfied passes the ports to Helper.IsSatisfiedOutput together with a
 * scratch list that is emptied after every call.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Connections;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Physics.Flows.Conditions
{
    public abstract class OneFlowCondition : FlowCondition, IOneFlowCondition
    {
        public OneFlowCondition(String name, String context, IMultiFlowData data, String dataId) 
            : base(name, context, data)
        {
            _dataId = dataId;
        }

        #region IOneFlowCondition
        public String FlowConnectionTag            { get { return _dataId; } }
        public IOneFlowData Data
        {
            get
            {
                // A missing key leaves the cache null, so the lookup is tried again on the next
                // read.
                if (_oneFlowData == null)
                    MultiFlowData.MultiData.TryGetValue(FlowConnectionTag, out _oneFlowData);

                return _oneFlowData;
            }
        }

        public override bool IsSatisfied(IEnumerable<IConnectionPort> ports)
        {
            var pList   = ports as IList<IConnectionPort>;
            if (pList == null)
                pList = ports.ToArray();

            var result  = Helper.IsSatisfiedOutput
                                (this, pList, _inputsAndOutputs);

            // Emptying the list keeps paths gathered in one check out of the next.
            _inputsAndOutputs.Clear();
            return result;
        }
        #endregion

        #region ICloneable
        protected override void DoOnPropertyChanged(String propertyName, Object newValue, Object oldValue)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Dropping the cache makes the next read of Data look up the entry in the new
            // MultiFlowData.
            if (propertyName == "MultiFlowData")
                _oneFlowData = null;
        }

        protected override object DoClone(object context)
        {
            OneFlowCondition clone = base.DoClone(context) as OneFlowCondition;

            clone._oneFlowData = null;
            // A fresh list keeps the clone from sharing the original's scratch list.
            clone._inputsAndOutputs = new List<ConnectionPath>();

            return clone;
        }
        #endregion

        #region Instance fields
        private String  _dataId;
        private IOneFlowData    _oneFlowData;
        private List<ConnectionPath> _inputsAndOutputs = new List<ConnectionPath>();
        #endregion
    }
}
