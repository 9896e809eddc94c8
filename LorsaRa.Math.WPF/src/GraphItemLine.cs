using System;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Math.LinearAlgebra;   

namespace LorsaRa.Math.WPF
{   
    /// <summary>
    /// Represents a line in a graph.
    /// </summary>
    public class GraphItemLine : GraphItem
    {
        #region Fields

        /// <summary>
        /// Both ends default to the origin (0,0), so the setters stay silent when that value is
        /// assigned first.
        /// </summary>
        private Point _start;
        private Point _end;

        #endregion
        #region Constructors and Destructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public GraphItemLine() : base()
        {
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        public GraphItemLine(Point start, Point end) : base()
        {
            // Fields are assigned directly, so constructing with points raises no property change.
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="startD">Start.</param>
        /// <param name="endD">End.</param>
        public GraphItemLine(Vector2 startD, Vector2 endD) : base()
        {
            // Unlike the Point constructors, this goes through the setters, so it raises "Start"
            // and "End" changes for any end that is not the origin.
            StartD = startD;
            EndD = endD;
        }

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="start">Start.</param>
        /// <param name="end">End.</param>
        /// <param name="info">Info.</param>
        /// <param name="style">Style.</param>
        public GraphItemLine(Point start, Point end, object info, Style style) : base(info, style)
        {
            _start = start;
            _end = end;
        }

        #endregion
        #region Public Instance Properties

        /// <summary>
        /// Gets or sets start.
        /// </summary>
        public Point Start
        {
            get
            {
                return _start;
            }
            set
            {
                // Point equality compares X and Y exactly, so only an actual move raises a change.
                if (_start == value)
                {
                    return;
                }

                _start = value;
                OnPropertyChanged("Start", null, null);
            }
        }

        /// <summary>
        /// Gets or sets start.
        /// </summary>
        public Vector2 StartD
        {
            get
            {
                // X1 maps to X and X2 to Y, matching the StartD setter.
                return new Vector2(Start.X, Start.Y);
            }
            set
            {
                Start = new Point(value.X1, value.X2);
            }
        }

        /// <summary>
        /// Gets or sets end.
        /// </summary>
        public Point End
        {
            get
            {
                return _end;
            }
            set
            {
                if (_end == value)
                {
                    return;
                }

                _end = value;
                OnPropertyChanged("End", null, null);
            }
        }

        /// <summary>
        /// Gets or sets end.
        /// </summary>
        public Vector2 EndD
        {
            get
            {
                return new Vector2(End.X, End.Y);
            }
            set
            {
                End = new Point(value.X1, value.X2);
            }
        }

        #endregion
    }
}
