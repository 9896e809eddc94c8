/*
 * Holds a grouping value and its index with an expandable state that raises property-change
 * notifications, comparing by value and index.
 */
using LorsaRa.Common.Events;

namespace CalreLor.Core.Project
{
    public class GroupDescription : NotifyPropertyChange
    {
        private bool _isExpanded;
        private object _value;
        private int _index;

        public GroupDescription(object value, int index)
        {
            _value = value;
            // Groups start expanded.
            _isExpanded = true;
            _index = index;
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetValue(nameof(IsExpanded), _isExpanded != value, value, ref _isExpanded); }
        }


        public object Value
        {
            get { return _value; }
        }


        public override int GetHashCode()
        {
            if (_value == null)
                return 0;

            return _value.GetHashCode();
        }


        /// <summary>
        /// A null value equals any other null-valued description regardless of index; otherwise
        /// index and value must both match. The hash uses only the value, so equal descriptions
        /// always hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is GroupDescription gd)
            {
                if (_value == null)
                    return gd._value == null;

                return _index == gd._index && 
                    System.Collections.Generic.EqualityComparer<object>.Default.Equals(_value, gd._value);
            }
            return base.Equals(obj);
        }
    }
}
