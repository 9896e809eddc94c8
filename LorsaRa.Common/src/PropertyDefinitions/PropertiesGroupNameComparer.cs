/*
 * Orders properties by group first, then by the name-index order of PropertiesNameComparer. Each
 * group value is read from metadata against the SubProperty parent value of the comparer's Owner
 * and its Context, and IValue<string> groups are unwrapped to their string. GroupOrderMap ranks
 * groups by integer; unmapped groups rank 0.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LorsaRa.Common.PropertyDefinitions
{
    public class PropertiesGroupNameComparer : PropertiesNameComparer
    {
        // Mapping for group and order (index)
        private Dictionary<string, int> _groupMap = new Dictionary<string, int>();

        #region PropertiesComparer

        public override int Compare(IProperty x, IProperty y)
        {
            var owner = this.Owner;
            // GetSubPropertyParentValue makes a sub-property's group be evaluated against the
            // object it actually reads from, not the top-level owner.
            var g1 = Metadata.Group.GetValue(x.Metadata, Helper.GetSubPropertyParentValue(owner, x), Context);
            var g2 = Metadata.Group.GetValue(y.Metadata, Helper.GetSubPropertyParentValue(owner, y), Context);
            var result = 0;
            var s1 = g1 is IValue<string> ? (g1 as IValue<string>).Value : g1 as string;
            var s2 = g2 is IValue<string> ? (g2 as IValue<string>).Value : g2 as string;
            result = ComparisonHelper.CompareReferences(s1, s2);
            if (result == 0 && s1 != null)
            {
                // TryGetValue leaves 0 for an unmapped group. Example: with {"General": 1,
                // "Advanced": 2}, "General" sorts before "Advanced", and an unmapped "Other" (0)
                // sorts before both.
                _groupMap.TryGetValue(s1, out var index1);
                _groupMap.TryGetValue(s2, out var index2);
                result = index1.CompareTo(index2);
                if (result == 0)
                    result = s1.CompareTo(s2);
            }
            if (result != 0)
                return result;
            // Same group, so the base class's per-name index decides.
            return base.Compare(x, y);
        }

        #endregion

        #region ...

        public PropertiesGroupNameComparer() { }

        public Dictionary<string, int> GroupOrderMap { get { return _groupMap; } }

        #endregion

        /// <summary>
        /// A single shared instance. Its GroupOrderMap is mutable, and ShallowClone copies share
        /// that map.
        /// </summary>
        public static readonly PropertiesGroupNameComparer Instance = new PropertiesGroupNameComparer();
    }
}
