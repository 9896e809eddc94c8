using System;
using System.Collections;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;

namespace LorsaRa.Math
{
	/// <summary>Represents a list of appending, non overlapping intervals.
	///	Interval N ends, where interval N+1 starts.
	///	The list and the sequence of intervals is implicitly ordered. 
	/// Every item represents an interval. The interval stops, where the next interval starts. 
	/// The start and end of the first and last intervals can be adjusted.
	/// </summary>
	public abstract class IntervalOrderedList<TItem, TInterval> : OrderedListBase<TItem>
		where TInterval : IComparable<TInterval>
	{
		#region members

		/// <summary>
		/// Index of the last matched interval, kept as a starting guess for the next lookup. It
		/// stays null until the first full scan succeeds.
		/// </summary>
		private int? _lastInterval;

		#endregion

		#region constructors

		public IntervalOrderedList()
		{
		}

		public IntervalOrderedList(bool order, params TItem[] items)
			: base(order, items, false, true)
		{ }

		public IntervalOrderedList(bool order, IList<TItem> items, bool itemsAreOrdered = false, bool notifyItemsSubchanges = true)
			:base(order, items, itemsAreOrdered, notifyItemsSubchanges)
		{ }
		#endregion

		#region properties

		public IInterval<TInterval> FullInterval
		{
			get 
			{
				// Ensures the list is sorted before the first and last entries are read as the
				// outer bounds.
				Order(true);
				if (Count == 0)
					return null;
				else if (Count == 1)
					return new Interval<TInterval>(this.GetSortValue(this[0]));
				else
					return new Interval<TInterval>(this.GetSortValue(this[0]), true, this.GetSortValue(this[Count - 1]), true, false);
			}
		}
		#endregion

		#region methods

		public IInterval<TInterval> GetInterval(int index)
		{
			Order(true);
			// With no entries, the whole range counts as a single interval.
			if (Count == 0)
				return Interval<TInterval>.Full;
			else if (index < 0) // outside the lower bound.
				return new Interval<TInterval>(this.GetSortValue(this[0]), true, true);
			else {
				// An index past the end is clamped to the last interval, which is open-ended
				// above.
				if (index >= Count)
					index = Count - 1;
				if (index == Count - 1)
					return new Interval<TInterval>(this.GetSortValue(this[index]), true, false);
				else
					return new Interval<TInterval>(this.GetSortValue(this[index]), true, this.GetSortValue(this[index + 1]), true, false);
			}
		}

		/// <summary>Retrieves the approriate interval point, where point of intersection is.
		/// </summary>
		/// <param name="intervalPoint">Ρointer to interval.</param>
		/// <returns>Returns the interval number. -1 returned, if given interval is outside.</returns>
		public virtual int GetIntervalIndex(TInterval intervalPoint)
		{
			Order(true);
			if (_lastInterval.HasValue && _lastInterval.Value < Count)
			{
				// check: point of intersection between _lastIndex - cached value, because
				// often _lastIndex == intervalPoint lies between ajacent 2 segments.
				if (IntervalContains(_lastInterval.Value, intervalPoint))
					return _lastInterval.Value;

				// check: point is in the next interval?
				if (Comparer<TInterval>.Default.Compare(intervalPoint, GetIntervalToValue(_lastInterval.Value)) > 0 && IntervalContains(_lastInterval.Value + 1, intervalPoint))
				{
					_lastInterval = _lastInterval.Value + 1;
					return _lastInterval.Value;
				}
				// check: point is in the previous interval?
				if (Comparer<TInterval>.Default.Compare(intervalPoint, GetIntervalFromValue(_lastInterval.Value)) < 0 && IntervalContains(_lastInterval.Value - 1, intervalPoint))
				{
					_lastInterval = _lastInterval.Value - 1;
					return _lastInterval.Value;
				}
			}

			// last resort: find all segments.
			for (int i = -1; i < Count; i++)
			{
				if (IntervalContains(i, intervalPoint))
				{
					_lastInterval = i;
					return i;
				}
			}
			
			// he point is not inside ANY segment of the collection
			return -1;
		}

		protected override void DoOrder()
		{
			Items.Sort((a, b) => GetSortValue(a).CompareTo(GetSortValue(b)));
		}

		protected override bool ShoudResetIsOrdered(IndexedItemsChangedEventArgs<int> e)
		{
			if (base.ShoudResetIsOrdered(e))
			{
				if (e.Change == ItemsChanges.Add || e.Change == ItemsChanges.Replace)
				{
					Comparer<TInterval> comparer = Comparer<TInterval>.Default;
					int index = e.NewIndex;
					var itemInterval = GetSortValue(this[index]);
					// Only the changed item's immediate neighbours are compared. The list stays
					// ordered if the item is not smaller than its predecessor and not larger than
					// its successor.
					if (index > 0 && comparer.Compare(GetSortValue(this[index - 1]), itemInterval) > 0)
						return true;
					if (index < Count - 1 && comparer.Compare(GetSortValue(this[index + 1]), itemInterval) < 0)
						return true;
					return false;
				}
				else
					return true;
			}
			else
				return false;
		}

		protected abstract TInterval GetSortValue(TItem item);

		private TInterval GetIntervalFromValue(int index)
		{
			Order(true);
			if (Count == 0)
				return TypeHelper<TInterval>.GetBound(true, true);
			else if (index < 0) // outside the lower bound.
				return TypeHelper<TInterval>.GetBound(true, true);
			else
			{
				if (index >= Count)
					index = Count - 1;
				return this.GetSortValue(this[index]);
			}
		}

		private TInterval GetIntervalToValue(int index)
		{
			Order(true);
			if (Count == 0)
				return TypeHelper<TInterval>.GetBound(false, true);
			else if (index < 0) // outside the lower bound.
				return this.GetSortValue(this[0]);
			else
			{
				if (index >= Count)
					index = Count - 1;
				if (index == Count - 1)
					return TypeHelper<TInterval>.GetBound(false, true);
				else
					return this.GetSortValue(this[index + 1]);
			}
		}

		private bool IntervalContains(int index, TInterval value)
		{
			Order(true);
			// With no entries, every value counts as contained. GetIntervalIndex therefore returns
			// -1 from the first scan step.
			if (Count == 0)
				return true;
			else if (index < 0) // outside the lower bound.
				return Comparer<TInterval>.Default.Compare(value, this.GetSortValue(this[0])) <= 0;
			else
			{
				if (index >= Count)
					index = Count - 1;
				if(index == Count - 1)
				return Comparer<TInterval>.Default.Compare(value, this.GetSortValue(this[index])) >= 0;
				else
				return Interval<TInterval>.Contains(value, this.GetSortValue(this[index]), true, this.GetSortValue(this[index+1]), true);
			}
		}
		#endregion
	}
}
