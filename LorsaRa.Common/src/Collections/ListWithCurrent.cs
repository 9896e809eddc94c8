/*
 * A List<T> that tracks a selected item by index, with -1 meaning none. Setting Current selects
 * the item's IndexOf, so an item not in the list clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    public class ListWithCurrent<T> : List<T>,IListWithCurrent<T>
    {
        #region ICurrent Members
        private int _currentIndex = -1;
        public T Current
        {
            get 
            {
                // An index at or beyond Count, which the setter stores unchecked, reads as
                // default(T).
                return (CurrentIndex >= 0 && CurrentIndex < this.Count) ? this[CurrentIndex] : default(T);
            }
            set
            {
                CurrentIndex = IndexOf(value);
            }
        }

        public int CurrentIndex
        {
            get { return _currentIndex; }
            set { SetCurrentIndex(value); }
        }
        protected virtual void SetCurrentIndex(int index)
        {
            if (_currentIndex == index)
                return;
            // Any index below -1 is clamped to -1, the no-selection value.
            if (index < -1) index = -1;
            _currentIndex = index;
        }
        #endregion

        public ListWithCurrent(IList<T> items): base(items){    }
        public ListWithCurrent() { }
    }
}
