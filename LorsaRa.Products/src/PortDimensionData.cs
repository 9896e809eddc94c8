/*
 * Holds a port's region, orientation, input flag and anchors as read-only values fixed at
 * construction.
 */
using System.Collections.Generic;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;

namespace LorsaRa.Products
{
    public class PortDimensionData
    {
        #region Fields
        private IRegion _region;
        private PortOrientation<Vector3> _orientation;
        private bool _isInput;
        /// <summary>
        /// Pairs of vectors given as trailing constructor arguments; when none are given this is an
        /// empty array.
        /// </summary>
        private IEnumerable<System.Tuple<Vector3, Vector3>> _anchors;

        #endregion

        /// <summary>
        /// Arguments are stored as given, without any checks.
        /// </summary>
        public PortDimensionData(IRegion region, 
                                 PortOrientation<Vector3> orientation,
                                 bool isInput,
                                 params System.Tuple<Vector3, Vector3>[] anchors)
        {
            _orientation = orientation;
            _region = region;
            _isInput = isInput;
            // When the caller passes an array directly, that same array is kept, so later changes
            // to it show through Anchors.
            _anchors = anchors;
        }

        #region Properties

        public bool IsInput
        {
            get
            {
                return _isInput;
            }
        }

        public PortOrientation<Vector3> Orientation
        {
            get
            {
                return _orientation;
            }
        }

        public IRegion Region
        {
            get
            {
                return _region;
            }
        }

        public IEnumerable<System.Tuple<Vector3, Vector3>> Anchors
        {
            get
            {
                return _anchors;
            }
        }

        #endregion
    }
}
