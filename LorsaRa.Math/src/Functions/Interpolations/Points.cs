using System;
using System.Collections.Generic;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Represents an ordered list of points.
    /// </summary>
    public class Points : IntervalOrderedList<Vector2, double>
    {
        #region Constructors

        /// <summary>
        /// Creates and initializes an instance of the <see cref="Points"/> class.
        /// </summary>
        public Points()
        {
        }

        /// <summary>
        /// Creates and initializes an instance of the <see cref="Points"/> class.
        /// </summary>
        public Points(bool order, IList<Vector2> points, bool pointsAreOrdered = false)
            : base(order, points, pointsAreOrdered, false)
        {
        }

        #endregion

        #region Public members

        #region FullYInterval

        /// <summary>
        /// Determines the full interval of Y values.
        /// </summary>
        /// <returns>The full Y interval or null if there is no point.</returns>
        public IInterval<double> FullYInterval
        {
            get
            {
                // Ordering first also merges points with equal X, so the interval reflects the
                // merged Y values.
                Order();

                if (Count == 0)
                    return null;

                if (Count == 1)
                {
                    // If we have only one point, we create a point interval.
                    var first = base[0];
                    // A single point gives a degenerate interval of one value.
                    return new Interval<double>(first.X2);
                }

                // If we have at least two points, we create a full interval.
                var ascendingPoints = base[0];
                double minY, maxY;
                minY = maxY = ascendingPoints.X2;
                foreach (var ascendingPoint in this)
                {
                    if (Comparer<double>.Default.Compare(minY, ascendingPoint.X2) > 0) minY = ascendingPoint.X2;
                    if (Comparer<double>.Default.Compare(maxY, ascendingPoint.X2) < 0) maxY = ascendingPoint.X2;
                }
                // Both bounds are included; the interval runs from the smallest to the largest Y
                // found.
                return new Interval<double>(minY, true, maxY, true, false);
            }
        }

        #endregion

        #region Invert

        /// <summary>
        /// Returns a new instance of the <see cref="Points"/> class with inverted X and Y values.
        /// </summary>
        /// <returns>The inverted instance.</returns>
        public Points Invert()
        {
            if (Count == 0) return null;

            var invertedPoints = CreateInvertedPointsInstance();

            // The inverted points were created ordered by the constructor, so they only need
            // explicit ordering when this list is not ordered.
            if (!IsOrdered) invertedPoints.Order();

            return invertedPoints;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Points"/> class populated with inverted points.
        /// </summary>
        /// <remarks>
        /// This method can be overridden by derived classes in order to create other instances.
        /// </remarks>
        protected virtual Points CreateInvertedPointsInstance()
        {
            return new Points(true, CreateInvertedPoints());
        }

        protected IList<Vector2> CreateInvertedPoints()
        {
            List<Vector2> result = new List<Vector2>(Count);
            foreach (var point in this)
                result.Add(new Vector2(point.X2, point.X1));
            return result;
        }

        #endregion

        protected override void DoOrder()
        {
            base.DoOrder();
            if (Count > 1)
            {
                Vector2 point;
                // Walks backwards so RemoveAt does not shift the items still to be visited. Each
                // pair with equal X is merged into one point whose Y is their mean; three equal X
                // values with Y 0, 0 and 3 end up as 0.75 rather than 1, because merging happens
                // pairwise from the end.
                for (int i = Count - 2; i >= 0; i--)
                {
                    point = this[i];
                    if ((point.X1.Equals(this[i + 1].X1)))
                    {
                        point.X2 = (point.X2 + this[i + 1].X2)/2;
                        this[i] = point;
                        RemoveAt(i + 1);
                    }
                }
            }
        }

        protected override bool ItemSubChangedAffectsOrder(Vector2 item, EventArgs e)
        {
            // Only a change of X can move an item, because the sort value is X1.
            return e.SinglePropertyName() == "X1";
        }

        /// <summary>
        /// Returns the value of the item which is used to order.
        /// </summary>
        /// <param name="item">The item to get the sort value for.</param>
        /// <returns>The sort value.</returns>
        protected override double GetSortValue(Vector2 item)
        {
            return item.X1;
        }

        #endregion
    }
}
