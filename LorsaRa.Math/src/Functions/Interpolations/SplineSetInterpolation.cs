/*
 * Maps a scalar value to a spline by interpolating between an ordered set of items, each holding a
 * spline at a value. It also finds the value whose spline passes through a given 2D point. Prepare
 * orders and prepares the items, checks that at least two remain, and builds one blade per point
 * index: a linear curve through the matching points of all item splines. Evaluating at a value
 * picks the neighbouring pair of items, samples every blade there, and lets the higher-degree
 * spline create the new spline from those points. Evaluating at a point first brackets it between
 * item splines, then narrows the value by bisection.
 */
namespace LorsaRa.Math.Functions.Interpolations
{
	using LorsaRa.Common;
	using LorsaRa.Common.Collections;
	using LorsaRa.Common.Containments;
	using LorsaRa.Common.Events;
	using LorsaRa.Common.PropertyDefinitions;
	using LorsaRa.Common.XML;
	using LorsaRa.Math.LinearAlgebra;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	public class SplineSetInterpolation : Function1<double, SplineSetItem>, IFunction1<Vector2, SplineSetItem>, IHaveAvailableProperties, ISerializable
	{
		public static readonly IProperty ItemsProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetInterpolation>(nameof(Items), true, false);
		public static readonly IProperty AllowSplineExtrapolationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetInterpolation>(nameof(AllowSplineExtrapolation), true, false);
		public static readonly IProperty AllowSplineSetExtrapolationProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SplineSetInterpolation>(nameof(AllowSplineSetExtrapolation), true, false);

		/// <summary>
		/// The point form accepts the whole plane with closed ends; points beyond the items are
		/// rejected later, when bracketing.
		/// </summary>
		private static Interval<Vector2> _pointDomain = new Interval<Vector2>(new Vector2(double.MinValue, double.MinValue), true, new Vector2(double.MaxValue, double.MaxValue), true);
		/// <summary>
		/// Two or more items: closed at 2, open at int.MaxValue.
		/// </summary>
		private static Interval<int> _validItemCount = new Interval<int>(2, true, int.MaxValue, false);

		private SplineSetItems _items;
		/// <summary>
		/// About 3.2e-8, compared against the width of the value bracket during bisection.
		/// </summary>
		private double _bisectionTolerance = Math.Sqrt(1e-15);
		/// <summary>
		/// One blade per point index of the longest item spline; built by DoPrepare and dropped on
		/// clone.
		/// </summary>
		private IList<SplineSetBlade> _blades;
		/// <summary>
		/// Own flag only; IsPrepared also requires prepared items, so reordering or unpreparing an
		/// item spline makes the set unprepared again.
		/// </summary>
		private bool _isPrepared;
		private bool _allowSplineExtrapolation = true;
		private bool _allowSplineSetExtrapolation = true;

		static SplineSetInterpolation()
		{
			LorsaRa.Common.Metadata.IsReadOnly[ItemsProperty.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValue[ItemsProperty.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValueAccess[ItemsProperty.Metadata] = true;

			LorsaRa.Common.Metadata.IsReadOnly[AllowSplineExtrapolationProperty.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValue[AllowSplineExtrapolationProperty.Metadata] = true;
			LorsaRa.Common.Metadata.IsReadOnlyValueAccess[AllowSplineExtrapolationProperty.Metadata] = true;

			LorsaRa.Common.Metadata.IsReadOnly[AllowSplineSetExtrapolationProperty.Metadata] = false;
			LorsaRa.Common.Metadata.IsReadOnlyValue[AllowSplineSetExtrapolationProperty.Metadata] = true;
			LorsaRa.Common.Metadata.IsReadOnlyValueAccess[AllowSplineSetExtrapolationProperty.Metadata] = true;
		}

		public SplineSetInterpolation(params SplineSetItem[] items)
			: this((IList<SplineSetItem>)items)
		{
		}

		public SplineSetInterpolation(IList<SplineSetItem> items)
		{
			this._items = new SplineSetItems(true, items);
			this._items.PropertyChanged += this.OnItemsPropertyChanged;
		}

		public SplineSetItems Items
		{
			get
			{
				return this._items;
			}
		}

		public virtual Interval<int> ValidItemCount
		{
			get
			{
				return _validItemCount;
			}
		}

		/// <summary>
		/// Prepares the items first because ordering merges items with equal values, which can
		/// lower the count. Clearing the own flag then forces the blades to be rebuilt. Example:
		/// values 1 and 1 merge into one item, and a count of 1 fails the [2, MaxValue) check.
		/// </summary>
		public bool HasEnoughItems
		{
			get
			{
				if (!this.Items.IsPrepared)
				{
					this.IsPrepared = false;
					this.Items.Prepare();
				}

				return this.ValidItemCount.Contains(this.Items.Count);
			}
		}

		public bool IsPrepared
		{
			get
			{
				return this.Items.IsPrepared && this._isPrepared;
			}

			protected set
			{
				this._isPrepared = value;
			}
		}

		public IList<SplineSetBlade> Blades
		{
			get
			{
				return this._blades;
			}
		}

		/// <summary>
		/// Tolerance for the parameter when brackets are calculated by bisection. Default value is <c>Math.Sqrt(1e-15)</c>, must be a positive value.
		/// </summary>
		public double BisectionTolerance
		{
			get
			{
				return this._bisectionTolerance;
			}

			set
			{
				if (value <= 0.0)
				{
					throw new ArgumentOutOfRangeException(nameof(this.BisectionTolerance), value, "Must be > 0.");
				}

				this._bisectionTolerance = value;
			}
		}

		public bool AllowSplineExtrapolation
		{
			get
			{
				return this._allowSplineExtrapolation;
			}

			set
			{
				bool toRaise = !(this._allowSplineExtrapolation == value);

				this._allowSplineExtrapolation = value;

				if (toRaise)
				{
					this.OnPropertyChanged(nameof(this.AllowSplineExtrapolation));
				}

				// The setting is pushed to every item spline even when the flag is unchanged, so
				// calling the setter also re-syncs item splines that differ.
				this.SetAllowSplineExtrapolation();
			}
		}

		public bool AllowSplineSetExtrapolation
		{
			get
			{
				return this._allowSplineSetExtrapolation;
			}

			set
			{
				if (this._allowSplineSetExtrapolation == value)
				{
					return;
				}

				this._allowSplineSetExtrapolation = value;
				// The domain is rebuilt because CreateDomain1 depends on this flag.
				this.RecreateDomain(true);
				this.OnPropertyChanged(nameof(AllowSplineSetExtrapolation));
			}
		}

		IEnumerable<IContainment<Vector2>> IFunction<Vector2, SplineSetItem>.Domain => ((IFunction1<Vector2, SplineSetItem>)this).Domain.ToEnumerable();

		IContainment<Vector2> IFunction1<Vector2, SplineSetItem>.Domain => _pointDomain;

		public IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return ItemsProperty;
				yield return AllowSplineExtrapolationProperty;
				yield return AllowSplineSetExtrapolationProperty;
			}
		}

		public void SetAllowSplineExtrapolation()
		{
			for (int i = 0; i < this.Items.Count; i++)
			{
				this.Items[i].Spline.AllowExtrapolation = this.AllowSplineExtrapolation;
			}
		}

		public void Prepare()
		{
			if (this.IsPrepared)
			{
				return;
			}

			// Cleared before the work, so a throw from the count check or from DoPrepare leaves
			// the instance unprepared.
			this.IsPrepared = false;
			this.Items.Prepare();

			if (!this.HasEnoughItems)
			{
				throw new NotSupportedException($"Items.Count ({this.Items.Count}) must be in interval {this.ValidItemCount}.");
			}

			this.DoPrepare();
			this.IsPrepared = true;
		}

		public SplineSetItem Evaluate(Vector2 point)
		{
			return ((IFunction1<Vector2, SplineSetItem>)this).Evaluate(point);
		}

		/// <summary>
		/// Only the first parameter is used; an empty array throws an index error.
		/// </summary>
		public SplineSetItem Evaluate(params Vector2[] parameters)
		{
			return this.Evaluate(parameters[0]);
		}

		SplineSetItem IFunction1<Vector2, SplineSetItem>.Evaluate(Vector2 parameter)
		{
			// Preparing here ensures the blades exist before the point is bracketed.
			this.Prepare();
			return this.DoEvaluate(parameter);
		}

		public Interval<double> BracketPointByItemValues(Vector2 point)
		{
			return this.BracketPointByItemValues(point, this.AllowSplineSetExtrapolation);
		}

		#region ISerializable members

		/// <summary>
		/// Serializes this instance. In derived classes do not forget to override and call
		/// this, <see cref="Clone(object)"/> and an activator to make support deep cloning and serialize deserialize.
		/// </summary>
		public virtual void Serialize(ISerializationData data)
		{
			data.AddArray<SplineSetItem>(this._items, nameof(this.Items));
			data.AddValueType<double>(this._bisectionTolerance, nameof(this.BisectionTolerance));
			data.AddValueType<bool>(this._allowSplineExtrapolation, nameof(this.AllowSplineExtrapolation));
			data.AddValueType<bool>(this._allowSplineSetExtrapolation, nameof(this.AllowSplineSetExtrapolation));
		}

		#endregion

		protected virtual void DoPrepare()
		{
			// Keeps the items in ascending value, which CreateBlades relies on when it pairs blade
			// point i with Items[i].
			this.Items.Order();

			if (this.Items.Count < 2)
			{
				throw new NotSupportedException("At least two items are needed.");
			}

			IList<IList<Vector2>> bladePoints = this.CreateBladePoints();
			this._blades = this.CreateBlades(bladePoints);
		}

		protected virtual IList<IList<Vector2>> CreateBladePoints()
		{
			int maxItemPointCount = this.Items.MaxItemPointCount;

			if (maxItemPointCount == 0)
			{
				return null;
			}

			int itemCount = this.Items.Count;
			List<IList<Vector2>> result = new List<IList<Vector2>>(maxItemPointCount);

			// Creating a list for each point index, with room for the points of all items.
			for (int i = 0; i < maxItemPointCount; i++)
			{
				result.Add(new List<Vector2>(itemCount));
			}

			int itemPointCount; 
			int pointOffset; 
			int quot; 
			int rem; 
			int itemSplinePointCount; 
			double distance; 
			double parameter;

			// Ordering the points of each item to the result lists.
			foreach (SplineSetItem item in (NotifyChangeList<SplineSetItem>)this.Items)
			{
				itemPointCount = item.Spline.Points.Count;
				// The number of points this item lacks compared with the longest item spline. The
				// missing points are sampled from the item's own spline, so every blade gets one
				// point per item.
				pointOffset = (maxItemPointCount - itemPointCount);

				// Inserting point offset points.
				if (pointOffset > 0)
				{
					// Non edge point count.
					itemSplinePointCount = itemPointCount - 1;

					// Calculating how many points have to be inserted onto a single interval.
					quot = Math.DivRem(pointOffset, itemSplinePointCount, out rem);
					// Index of the blade list that receives the next point; it advances once per
					// original or inserted point.
					int resultIndex = 0;

					for (int i = 0; i < itemSplinePointCount; i++)
					{
						if (i == 0)
						{
							result[resultIndex++].Add(item.Spline.Points[i]);
						}

						// 1 extra, =quot+rem.
						IInterval<double> itemInterval = item.Spline.Points.GetInterval(i);
						int pointCount = quot + rem;

						// Resetting for point splits on next intervals.
						rem = 0;
						// Inserted points are evenly spaced in X1 inside the interval, with Y
						// taken from the item's spline. For example, an interval of length 3 with
						// 2 points gets them at 1 and 2 past its start.
						distance = itemInterval.Length() / (pointCount + 1);
						parameter = item.Spline.Points[i].X1 + distance;

						for (int j = 0; j < pointCount; j++)
						{
							result[resultIndex++].Add(new Vector2(parameter, item.Spline.Evaluate(parameter)));
							parameter += distance;
						}

						// The end point of each interval is added here, so an interior point is
						// added once and not again as the start of the next interval.
						result[resultIndex++].Add(item.Spline.Points[i + 1]);
					}
				}

				// No point offset. Adding items points to results.
				else 
				{
					// The item already has the maximum count, so its points map one to one onto
					// the blades.
					for (int i = 0; i < itemPointCount; i++) 
					{
						result[i].Add(item.Spline.Points[i]);
					}
				}
			}

			return result;
		}

		/// <param name="bladePoints">Point collections where Points[0] are the item.Spline.Points[0] of all items,
		/// Points[1] are the items.Spline.Points[1] of all items, etc.</param>
		protected virtual IList<SplineSetBlade> CreateBlades(IList<IList<Vector2>> bladePoints)
		{
			int itemCount = this.Items.Count;
			List<SplineSetBlade> resultList = new List<SplineSetBlade>(bladePoints.Count);

			foreach (IList<Vector2> points in bladePoints)
			{
				// First degree spline curve for current blade.
				// X coordinates are the items parameters for the items.
				// Y coordinates are the item points for the current blade (points on different splines with different X coordinates).
				LinearSplineCurveInterpolation splineCurve = new LinearSplineCurveInterpolation(points);
				SplineInterpolation xFunction = splineCurve.XFunction as SplineInterpolation;
				SplineInterpolation yFunction = new LinearSplineInterpolation(Array.Empty<Vector2>());
					
				for (int i = 0; i < itemCount; i++)
				{
					// Pairs each item value with the X1 of the curve's parameter function at that
					// item's point, which is why blade points must follow item order.
					yFunction.Points.Add(new Vector2(this.Items[i].Value, xFunction.Points[i].X1));
				}

				resultList.Add(new SplineSetBlade(splineCurve, yFunction));
			}

			return resultList;
		}

		protected override SplineSetItem DoEvaluate(double parameter)
		{
			// A single item is accepted only at its exact value; any other value fails without
			// preparing, since preparation needs two items.
			if (this.Items.Count == 1)
			{
				if (this.Items[0].Value == parameter)
				{
					return this.Items[0];
				}

				throw new ArgumentOutOfRangeException("value", parameter, "Value is not Items[0].Value.");
			}

			this.Prepare();
			return this.DoEvaluateInternal(parameter);
		}

		/// <param name="value">Value is guaranteed to be accessible on the spline set items.</param>
		protected virtual SplineSetItem DoEvaluateInternal(double value)
		{
			if (!this.AllowSplineSetExtrapolation && !this.Items.FullInterval.Contains(value))
			{
				throw new ArgumentOutOfRangeException(nameof(value), value, "Value is not in Items.FullInterval");
			}

			// Lower item of the clamped pair; for values outside the items this is the first or
			// last pair, so the blades extrapolate.
			int itemIndex = this.GetItemIndex(value);
			SplineSetItem item1 = this.Items[itemIndex];

			// An exact hit returns the stored item itself, not a new one.
			if (item1.Value == value)
			{
				return item1;
			}

			SplineSetItem item2 = this.Items[itemIndex + 1];

			if (item2.Value == value)
			{
				return item2;
			}

			// One point per blade at this value; these become the points of the new spline.
			IList<Vector2> intersplinePoints = this.CreateIntersplinePoints(value);
			SplineInterpolation newSpline;

			// The higher-degree spline builds the result, and the lower item wins ties.
			if(item1.Spline.Degree >= item2.Spline.Degree)
			{
				newSpline = item1.Spline.Create(item2.Spline, intersplinePoints);
			}
			else
			{
				newSpline = item2.Spline.Create(item1.Spline, intersplinePoints);
			}

			newSpline.AllowExtrapolation = this.AllowSplineExtrapolation;
			// Interpolated items carry no tag.
			return new SplineSetItem(newSpline, value, null);
		}

		protected virtual SplineSetItem DoEvaluate(Vector2 point)
		{
			Interval<double> bracket = this.BracketPointByItemValues(point);

			// A zero-length bracket means the point lies exactly on an item spline, so that value
			// is evaluated directly.
			if (bracket.Length() == 0.0)
			{
				return base.Evaluate(bracket.FromValue);
			}

			return this.FindItemByBisection(point, bracket, 0.5);
		}
	
		/// <param name="valueInterval">Begins with an interval of non-zero length and is narrowed until its length is within <see cref="BisectionTolerance"/>.</param>
		protected virtual SplineSetItem FindItemByBisection(Vector2 point, Interval<double> valueInterval, double bisectionRatio)
		{
			double bisection;

			do
			{
				bisection = new DoubleInterval(valueInterval).Bisect(bisectionRatio);

				// If the point still lies between the splines at From and the split, the answer is
				// in the lower part, otherwise in the upper part; the bracket passed in is
				// narrowed in place.
				if (this.BracketPointByItemValues(point, valueInterval.FromValue, bisection, false) != null)
				{
					valueInterval.ToValue = bisection;
				}
				else
				{
					valueInterval.FromValue = bisection;
				}
			}

			while (valueInterval.Length() > this.BisectionTolerance);
			return base.Evaluate(bisection);
		}

		protected virtual Interval<double> BracketPointByItemValues(Vector2 point, bool allowExtrapolation)
		{
			SplineSetItem firstItem = this.Items[0];
			SplineSetItem lastItem = this.Items[this.Items.Count - 1];
			// The first try spans the whole set and may extrapolate past its ends if allowed.
			Interval<double> result = this.BracketPointByItemValues(point, firstItem, lastItem, allowExtrapolation);

			// A non-zero bracket that overlaps the items' range is narrowed to the first adjacent
			// pair holding the point. Zero-length hits and brackets wholly outside the range are
			// kept. Example: items at 0, 1 and 2, with a point between the splines at 1 and 2,
			// turn [0, 2] into [1, 2].
			if((result != null) && (result.Length() != 0.0) && (Interval<double>.Intersect(result, this.Items.FullInterval) != null))
			{
				if (this.Items.Count != 2)
				{
					// If no adjacent pair brackets the point, result stays null and the throw
					// below follows.
					result = null;

					for (int i = 0; i < this.Items.Count - 1; i++)
					{
						result = this.BracketPointByItemValues(point, this.Items[i], this.Items[i + 1], false);

						if (result != null)
						{
							break;
						}
					}
				}
			}

			if(result == null)
			{
				throw new ArgumentOutOfRangeException(nameof(point), point, "Point is not between spline set items.");
			}

			return result;
		}

		/// <param name="point">Point to be located between the splines of the items at <paramref name="value1"/> and <paramref name="value2"/>.</param>
		protected Interval<double> BracketPointByItemValues(Vector2 point, double value1, double value2, bool allowExtrapolation)
		{
			// Builds the items at both values through the base evaluation and brackets the point
			// between their splines.
			return this.BracketPointByItemValues(point, base.Evaluate(value1), base.Evaluate(value2), allowExtrapolation);
		}

		/// <param name="point">Point to be located between the splines of <paramref name="item1"/> and <paramref name="item2"/>.</param>
		protected virtual Interval<double> BracketPointByItemValues(Vector2 point, SplineSetItem item1, SplineSetItem item2, bool allowExtrapolation)
		{
			// Heights of both item splines at the point's X1; the point's X2 is compared against
			// them.
			double parameter1 = item1.Spline.Evaluate(point.X1);
			double parameter2 = item2.Spline.Evaluate(point.X1);

			// At bracket edges.
			if (point.X2 == parameter1)
			{
				return new Interval<double>(item1.Value);
			}

			if(point.X2 == parameter2)
			{
				return new Interval<double>(item2.Value);
			}

			// The point lies between the two heights (the equal ends were returned above), so the
			// bracket spans the two item values.
			if(new Interval<double>(parameter1, false, parameter2, false, true).Contains(point.X2))
			{
				return new Interval<double>(item1.Value, false, item2.Value, false, true);
			}
		
			// Trying to create an extrapolated bracket.
			if(allowExtrapolation)
			{
				double distance1 = Math.Abs(point.X2 - parameter1);
				double distance2 = Math.Abs(point.X2 - parameter2);
				// Extrapolation starts from the item whose spline is closer in height and moves
				// away from the other item.
				SplineSetItem fromItem = (distance1 < distance2)? item1: item2;
				// True when the closer item has the smaller value, so the search goes toward lower
				// values.
				bool isValueDecreasing = (item1.Value < item2.Value)? (fromItem == item1): (fromItem == item2);
				double extrapolateSpan = LorsaRa.Common.Containments.Helper.Length(this.Items.FullInterval);

				if(isValueDecreasing)
				{
					extrapolateSpan *= -1.0;
				}

				Interval<double> extrapolatedBracket;
				double toValue = fromItem.Value + extrapolateSpan;
		
				// Each miss doubles the step, so the far end goes v+L, v+3L, v+7L. For example,
				// with items at 0 and 10 and closer item 0, it tries -10, -30, -70. The search
				// gives null once the far end overflows to infinity.
				while(!double.IsInfinity(toValue))
				{
					extrapolatedBracket = this.BracketPointByItemValues(point, fromItem.Value, toValue, false);

					if(extrapolatedBracket != null)
					{
						return extrapolatedBracket;
					}

					extrapolateSpan *= 2.0;
					toValue += extrapolateSpan;
				}
			}

			return null;
		}
	
		/// <param name="value">Value that is guaranteed to be between items [0] and [^2] values.</param>
		protected virtual IList<Vector2> CreateIntersplinePoints(double value)
		{
			List<Vector2> resultList = new List<Vector2>(this.Blades.Count);
			Vector2 point;

			foreach (SplineSetBlade blade in this.Blades)
			{
				point = blade.GetPoint(value);
				resultList.Add(point);
			}

			return resultList;
		}

		protected int GetItemIndex(double value)
		{
			// Values outside the items can give a negative index or one past the last pair. For
			// example, with 4 items an index above 2 becomes 2, so Items[2] and Items[3] are used.
			int index = this.Items.GetIntervalIndex(value);

			// The top must not exceed the last item index to access [i+1].
			if(index < 0)
			{
				index = 0;
			}
			else if(index > (this.Items.Count - 2))
			{
				index = (this.Items.Count - 2);
			}

			return index;
		}

		protected override IContainment<double> CreateDomain1()
		{
			IContainment<double> result;

			// There is no domain without enough items, except with a single item, whose domain
			// becomes its own value range.
			if ((this.Items.Count != 1) && !this.HasEnoughItems)
			{
				result = null;
			}
			else
			{
				result = base.CreateDomain1();

				// Without set extrapolation, or with one item, the domain is narrowed to
				// Items.FullInterval; otherwise the base domain is kept.
				if(!this.AllowSplineSetExtrapolation || (this.Items.Count == 1))
				{
					(result as Interval<double>).SetFrom(this.Items.FullInterval);
				}
			}

			return result;
		}

		protected override object DoClone(object context)
		{
			SplineSetInterpolation result = base.DoClone(context) as SplineSetInterpolation;

			// Replacing items with a cloned one. This is the rule, all derved classes should follow this to support
			// data consistency.
			result._items = this._items.Clone() as SplineSetItems;

			// Blades are not cloned they can be recreated.
			result._blades = null;
			// Cleared so the clone rebuilds its blades from its own items on first use.
			result._isPrepared = false;

			return result;
		}

		private void OnItemsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// When the item list changes, the extrapolation setting is applied to the splines of all items.
			if (e is IndexedItemsChangedEventArgs<int>)
			{
				this.SetAllowSplineExtrapolation();
			}
		}

		public class Activator : IObjectActivator
		{
			public bool CanFillProperties
			{
				get
				{
					return true;
				}
			}

			public object CreateObject(IDeserializationData data)
			{
				return new SplineSetInterpolation(Array.Empty<SplineSetItem>());
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				SplineSetInterpolation result = item as SplineSetInterpolation;
				IEnumerable<SplineSetItem> items = data.GetPropertyValue(nameof(Items)) as IEnumerable<SplineSetItem>;

				if(items != null)
				{
					// Items are added before the flags are set, so the AllowSplineExtrapolation
					// setter below pushes the stored value onto the loaded item splines.
					result.Items.Add(items);
				}

				// This goes through the setter, so a stored tolerance of zero or less throws.
				result.BisectionTolerance = (double)data.GetPropertyValue(nameof(BisectionTolerance));
				result.AllowSplineExtrapolation = (bool)data.GetPropertyValue(nameof(AllowSplineExtrapolation));
				result.AllowSplineSetExtrapolation = (bool)data.GetPropertyValue(nameof(AllowSplineSetExtrapolation));
			}
		}
	}
}
