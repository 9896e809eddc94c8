using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.Math.LinearAlgebra;

namespace LorsaRa.Math.Functions.Interpolations
{
    /// <summary>
    /// Represents an interpolation function which consists of quadratic splines.
    /// </summary>
    public class QuadraticSplineInterpolation : SplineInterpolation
    {
        #region Constructors

        /// <summary>
        /// Creates and initializes an instance of the <see cref="QuadraticSplineInterpolation"/> class with the specified coordinates.
        /// </summary>
        /// <param name="points">The points to use.</param>
        public QuadraticSplineInterpolation(Vector2[] points) : this((IList<Vector2>) points)
        {
        }

        /// <summary>
        /// Creates and initializes an instance of the <see cref="QuadraticSplineInterpolation"/> class with the specified coordinates.
        /// </summary>
        /// <param name="points">The points to use.</param>
        public QuadraticSplineInterpolation(IList<Vector2> points)
            : this(true, 0, points)
        {
            // Set again after chaining so that the point-derived mode is active once construction
            // is finished.
            ParameterFromPoints = true;
        }

        /// <summary>
        /// Creates and initializes an instance of the <see cref="QuadraticSplineInterpolation"/> class with the specified coordinates.
        /// </summary>
        /// <param name="points">The points to use.</param>
        /// <param name="parameter">The parameter for the start or end point tangent.</param>
        public QuadraticSplineInterpolation(double parameter, params Vector2[] points)
            : this(parameter, (IList<Vector2>) points)
        {
        }

        /// <summary>
        /// Creates and initializes an instance of the <see cref="QuadraticSplineInterpolation"/> class with the specified coordinates.
        /// </summary>
        /// <param name="points">The points to use.</param>
        /// <param name="parameter">The parameter for the start or end point tangent.</param>
        public QuadraticSplineInterpolation(double parameter, IList<Vector2> points)
            : this(false, parameter, points)
        {
            Parameter = parameter;
        }

        private QuadraticSplineInterpolation(bool parameterFromPoints, double parameter, IList<Vector2> points)
            : base(points)
        {
            ParameterFromPoints = parameterFromPoints;
            Parameter = parameter;
        }

        #endregion

        #region Public members

        #region Parameter

        /// <summary>
        /// Gets or sets a value by which the start or end point tangent is defined.
        /// </summary>
        /// <remarks>
        /// A value of 1 means, the start tangent goes through the second point and the end tangent goes through the last but
        /// one point.
        /// </remarks>
        public double Parameter
        {
            get { return _parameter; }
            set
            {
                if (_parameter == value)
                    return;
                _parameter = value;
                OnPropertyChanged("Parameter");
                if (!ParameterFromPoints) OnPropertyChanged("ActualParameter");
                IsPrepared = false;
            }
        }
        private double _parameter;

        #endregion

        #region ParameterFromPoints

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is determined by point properties or takes the parameter value.
        /// </summary>
        public bool ParameterFromPoints
        {
            get { return _parameterFromPoints; }
            set
            {
                if (_parameterFromPoints == value)
                    return;
                _parameterFromPoints = value;
                OnPropertyChanged("ParameterFromPoints");
                OnPropertyChanged("ActualParameter");
                IsPrepared = false;
            }
        }
        private bool _parameterFromPoints;

        #endregion

        #region ActualParameter

        /// <summary>
        /// Gets the actual parameter value derived from point properties or just parameter value.
        /// </summary>
        /// <remarks>
        /// If ParameterFromPoints is true, the value defined by the first interval of the points interpolation is used.
        /// </remarks>
        public double ActualParameter
        {
            get
            {
                if (ParameterFromPoints)
                {
                    // Ordering also merges points with equal X, so the first two points have
                    // distinct X and the slope below has a non-zero divisor.
                    Points.Order();
                    if (Points.Count < 2) return 0;
                    var firstAscendingPoint = Points[0];
                    var secondAscendingPoint = Points[1];

                    double xDiff = secondAscendingPoint.X1 - firstAscendingPoint.X1;

                    // In this mode the start tangent is the slope of the first interval: points
                    // (0,0) and (2,4) give 2.
                    return (secondAscendingPoint.X2 - firstAscendingPoint.X2)/xDiff;
                }
                return Parameter;
            }
        }

        #endregion

        #region Degree

        /// <summary>
        /// Gets a value indicating the degree of the spline.
        /// </summary>
        public override int Degree
        {
            get { return 2; }
        }

        #endregion
        
        #endregion

        #region Protected members

        protected override int MinPointCount
        {
            get { return 2; }
        }

        protected override bool PrepareSegments()
        {
            int pointCount = Points.Count;
            int intervalCount = pointCount - 1;

            double firstParameter = ActualParameter;

            double widthX, widthY, scale;
            // Segments are created in ascending point order, so segment i covers points i and i +
            // 1.
            for (int i = 0; i < intervalCount; i++)
            {
                var point1 = Points[i];
                var point2 = Points[i + 1];

                widthX = point2.X1 - point1.X1;
                widthY = point2.X2 - point1.X2;

                // Chooses the quadratic coefficient so that the segment hits the next point. The
                // end slope, which is the start slope plus scale, becomes the start slope of the
                // next segment, so the spline has a continuous first derivative.
                scale = 2.0*(widthY/widthX - firstParameter);

                // The segment is built in local coordinates, with X measured from the start of its
                // interval; DoPrepare later shifts it by the interval start.
                SegmentWritable.Add(new Polynomial((Points[i].X2), firstParameter, scale/widthX/2.0));

                firstParameter = scale + firstParameter;
            }

            return true;
        }

        #endregion


        protected override SplineInterpolation DoCreate(SplineInterpolation spline, IList<Vector2> points)
        {
            var quadraticSpline = spline as QuadraticSplineInterpolation;
            // When both splines are quadratic, the merged spline uses the mean of the two
            // parameters.
            if (quadraticSpline == null) return new QuadraticSplineInterpolation(ParameterFromPoints, Parameter, points);
            else return new QuadraticSplineInterpolation(quadraticSpline.ParameterFromPoints, (Parameter + quadraticSpline.Parameter)/2, points);
        }

        protected override Interpolation DoInvert()
        {
            var result = base.DoInvert() as QuadraticSplineInterpolation;
            // An inverted slope is the reciprocal, so 0 has no inverse unless the parameter is
            // taken from the points.
            if (result.Parameter == 0)
            {
                if (!ParameterFromPoints)
                {
                    throw new NotSupportedException("QuadraticSplineInterpolation with 0 Parameter cannot be inverted.");
                }
            }
            else
            {
                result.Parameter = 1/result.Parameter;
            }
            return result;
        }
    }
}
