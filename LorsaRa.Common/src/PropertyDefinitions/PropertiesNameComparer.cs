/*
 * Orders properties by an integer index looked up by name in PropertyMap. The full name is tried
 * first, then a simplified name with any class prefix and "@" suffix removed. Names missing from
 * the map get index 0. SetIndex records an index under the part of the name after the last dot.
 */
using System;
using System.Collections.Generic;

using LorsaRa.Common.Collections;

namespace LorsaRa.Common.PropertyDefinitions
{
    public class PropertiesNameComparer : PropertiesComparer
    {
        /// <summary>
        /// Shared by reference with ShallowClone copies, because MemberwiseClone does not copy the
        /// dictionary.
        /// </summary>
        private Dictionary<string, int> _propertyMap = new Dictionary<string, int>();

        #region PropertiesComparer

        public override int Compare(IProperty x, IProperty y)
        {
            var index1 = GetIndex(x);
            var index2 = GetIndex(y);
            // Example: with {"Width": 1, "Height": 2}, Width against Height gives -1. Unmapped
            // names (0) sort before all positive indices, and equal indices compare as 0.
            return index1.CompareTo(index2);
        }

        #endregion

        #region ...

        public PropertiesNameComparer() { }

        public Dictionary<string, int> PropertyMap
        {
            get { return _propertyMap; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(PropertyMap));
                _propertyMap = value;
            }
        }

        public void SetIndex(IProperty property, int index)
        {
            var name = property.Name;
            // always use simple name (without class name) in map ...
            var lastIndexOfDot = name.LastIndexOf(".");
            // Example: "Shape.Width" is stored under "Width". A later property with the same
            // simple name overwrites the earlier index.
            if (lastIndexOfDot >= 0)
                name = name.Substring(++lastIndexOfDot);
            _propertyMap[name] = index;
        }

        private int GetIndex(IProperty property)
        {
            var name = property.Name;
            // An exact match wins, so a map entry keyed by the full name takes priority over the
            // simplified one.
            if (_propertyMap.TryGetValue(name, out var index))
                return index;
            name = GetSimplePropertyName(name);
            _propertyMap.TryGetValue(name, out index);
            return index;
        }

        private static string GetSimplePropertyName(string name)
        {
            var lastIndexOfDot = name.LastIndexOf(".");
            var lastIndexOfClone = name.LastIndexOf("@");
            if (lastIndexOfDot < 0 && lastIndexOfClone < 0)
                return name;
            if (lastIndexOfDot > 0)
            {
                if (lastIndexOfClone > lastIndexOfDot)
                    return name.Substring(lastIndexOfDot + 1, lastIndexOfClone - lastIndexOfDot - 1);
                else
                    return name.Substring(++lastIndexOfDot);
            }
            else
                return name.Substring(0, lastIndexOfClone);
        }

        #endregion

        public static readonly PropertiesNameComparer Instance = new PropertiesNameComparer();
    }
}
