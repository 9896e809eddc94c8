/*
 * Keeps spline set items ordered by value, merges items with equal values, and tracks whether the
 * order and every spline are ready. Prepare orders the list, then prepares each spline in that
 * order. A change to an item's Value marks the order stale.
 */
namespace LorsaRa.Math.Functions.Interpolations
{
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.Containments;
	using LorsaRa.Common.Events;
	using System;
	using System.Collections.Generic;

	public class SplineSetItems : IntervalOrderedList<SplineSetItem, double>
	{
		public SplineSetItems(bool order, params SplineSetItem[] items)
			: base(order, items)
		{
		}

		public SplineSetItems(bool order, IList<SplineSetItem> items)
			: base(order, items, false, true)
		{
		}

		public int MaxItemPointCount
		{
			get
			{
				int result = 0;

				// Prepared first, since merging equal values changes which splines are counted.
				this.Prepare();

				for(int i = 0; i < this.Count; i++)
				{
					SplineSetItem item = this[i];

					result = Math.Max(result, item.Spline.Points.Count);
				}

				return result;
			}
		}

		public bool IsPrepared
		{
			get
			{
				// Spline segments must be prepared following the item order.
				if(!this.IsOrdered)
				{
					return false;
				}

				for (int i = 0; i < this.Count; i++)
				{
					SplineSetItem item = this[i];

					if (!item.Spline.IsPrepared)
					{
						return false;
					}
				}

				return true;
			}
		}

		public void Prepare()
		{
			if (this.IsPrepared)
			{
				return;
			}

			// Spline segments must be prepared following the item order.
			this.Order();

			for (int i = 0; i < this.Count; i++)
			{
				SplineSetItem item = this[i];

				if (!item.Spline.IsPrepared)
				{
					item.Spline.Prepare();
				}
			}
		}

		protected override void DoOrder()
		{
			base.DoOrder();

			// Merging splines of items that have the same value.
			if (this.Count > 1)
			{
				// Walks backward so RemoveAt does not shift unvisited indices, and three equal
				// values fold into one. Example: values 1, 2, 2, 3 become 1, 2, 3, with the two
				// splines at 2 merged.
				for (int i = (this.Count - 2); i >= 0; i--)
				{
					SplineSetItem item = this[i];

					if (item.Value == this[i + 1].Value)
					{
						item.Spline = SplineInterpolation.Merge(item.Spline, this[i + 1].Spline);
						this.RemoveAt(i + 1);
					}
				}
			}
		}

		protected override bool ItemSubChangedAffectsOrder(SplineSetItem item, EventArgs e)
		{
			return LorsaRa.Common.Events.Helper.SinglePropertyName(e) == nameof(item.Value);
		}

		protected override double GetSortValue(SplineSetItem item)
		{
			return item.Value;
		}
	}
}
