using System;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Represents a point in a graph.
    /// </summary>
    public class GraphItemPoint : GraphItem
    {
        #region Fields

        /// <summary>
        /// Defaults to the origin (0,0), so assigning that value through the setter raises no
        /// change.
        /// </summary>
        private Point _point;

        #endregion
        #region Constructors and Destructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public GraphItemPoint() : base()
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="point">Point.</param>
        public GraphItemPoint(Point point) : base()
        {
            // The field is assigned directly, so no property change is raised during construction.
            _point = point;
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="pointD">Point.</param>
        public GraphItemPoint(Vector2 pointD) : base()
        {
            // This goes through the setter, so a "Point" change is raised unless pointD is (0,0).
            PointD = pointD;
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="point">Point.</param>
        /// <param name="info">Info.</param>
        /// <param name="style">Style.</param>
        public GraphItemPoint(Point point, object info, Style style) : base(info, style)
        {
            _point = point;
        }

        #endregion
        #region Public Instance Properties

        /// <summary>
        /// Gets or sets point.
        /// </summary>
        public Point Point
        {
            get
            {
                return _point;
            }
            set
            {
                // Point equality is exact on X and Y, so only an actual move raises a change.
                if (_point == value)
                {
                    return;
                }

                _point = value;
                OnPropertyChanged("Point", null, null);
            }
        }

        /// <summary>
        /// Gets or sets point.
        /// </summary>
        public Vector2 PointD
        {
            get
            {
                return new Vector2(Point.X, Point.Y);
            }
            set
            {
                Point = new Point(value.X1, value.X2);
            }
        }

        #endregion
        #region Public Instance Operator Overloads

        /// <summary>
        /// Converts point to new instance of <see cref="GraphItemPoint"/>.
        /// </summary>
        /// <param name="point">Parameter.</param>
        public static implicit operator GraphItemPoint(Point point)
        {
            // Each conversion creates a new item with the base defaults for info and style, never
            // an existing item.
            return new GraphItemPoint(point);
        }

        /// <summary>
        /// Converts point to new instance of <see cref="GraphItemPoint"/>.
        /// </summary>
        /// <param name="point">Parameter.</param>
        public static implicit operator GraphItemPoint(Vector2 point)
        {
            return new GraphItemPoint(point);
        }

        /// <summary>
        /// Converts graph point to type <see cref="Point"/>.
        /// </summary>
        /// <param name="graphPoint">Graph point.</param>
        public static implicit operator Point(GraphItemPoint graphPoint)
        {
            // The cast to object forces a reference check that no operator overload can change. A
            // null item has no value-type point to return, so the conversion throws.
            if ((object)graphPoint == null)
            {
                throw new ArgumentNullException("graphPoint");
            }

            return graphPoint.Point;
        }

        /// <summary>
        /// Converts graph point to type <see cref="Vector2"/>.
        /// </summary>
        /// <param name="graphPoint">Graph point.</param>
        public static implicit operator Vector2(GraphItemPoint graphPoint)
        {
            // This follows the same rule as the Point conversion: a null item throws instead of
            // yielding a default vector.
            if ((object)graphPoint == null)
            {
                throw new ArgumentNullException("graphPoint");
            }

            return graphPoint.PointD;
        }
        #endregion
    }
}
