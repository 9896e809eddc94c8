/*
 * Carries mesh optimization options: whether points and elements may be reduced, and the
 * tolerances to use. Equality compares both flags and the tolerances, while GetBytes and
 * GetHashCode derive only from the two flags, so parameters that differ only in tolerances produce
 * the same bytes and hash.
 */
using LorsaRa.Common;
using LorsaRa.Math.Geometry;
using System;
namespace LorsaRa.Math.LinearAlgebra.Geometry
{
    /// <summary>
    /// Parameters for optimizing mesh.
    /// </summary>
    public class MeshOptimizationParameters : IMeshOptimizationParameters
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public MeshOptimizationParameters()
        {
            // By default both reductions are allowed, with Tolerances.None.
            this._reduceElements = true;
            this._reducePoints = true;
            this._tolerances = Tolerances.None;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="reducePoints">True to allow proints reduction.</param>
        /// <param name="reduceElements">True allow elements reduction.</param>
        /// <param name="tolerances">Required tolerances.</param>
        public MeshOptimizationParameters(bool reducePoints, bool reduceElements, Tolerances tolerances)
        {
            ValidationHelper.ValidateNonNullArgument(tolerances, "tolerances");

            this._reducePoints = reducePoints;
            this._reduceElements = reduceElements;
            this._tolerances = tolerances;
        }
        #endregion // Constructors
        #region Properties

        /// <summary>
        /// True allows points reduction.
        /// </summary>
        public bool ReducePoints
        {
            get
            {
                return _reducePoints;
            }
        }

        /// <summary>
        /// True allows elements reduction.
        /// </summary>
        public bool ReduceElements
        {
            get
            {
                return _reduceElements;
            }
        }

        /// <summary>
        /// Gets tolerances need to achieve optimality.
        /// </summary>
        public Tolerances Tolerances
        {
            get
            {
                return _tolerances;
            }
        }
        #endregion // Properties
        #region Public methods

        ///<inheritdoc/>
        public object Clone()
        {
            return DoClone();
        }

        ///<inheritdoc/>
        public virtual bool Equals(IMeshOptimizationParameters other)
        {
            // Only MeshOptimizationParameters instances, including subclasses, can be equal; any
            // other implementation, or null, gives false.
            var op = other as MeshOptimizationParameters;
            if (op == null)
                return false;

            return
                ReduceElements == op.ReduceElements &&
                ReducePoints == op.ReducePoints &&
                Tolerances.Equals(op.Tolerances);
        }
        #endregion // Public methods
        #region Implementation of IGetBytes

        ///<inheritdoc/>
        public byte[] GetBytes()
        {
            // BitConverter.GetBytes(bool) yields one byte, 1 for true and 0 for false, so the
            // result is two bytes: the points flag, then the elements flag.
            return new byte[]
                {
                    BitConverter.GetBytes(_reducePoints)[0],
                    BitConverter.GetBytes(_reduceElements)[0],
                };
        }
        #endregion // Implementation of IGetBytes

        public override int GetHashCode()
        {
            // Maps the four flag combinations to 0 through 3; e.g. points only gives 1 and neither
            // gives 3.
            if (_reduceElements && _reducePoints)
                return 0;
            if (_reducePoints)
                return 1;
            if (_reduceElements)
                return 2;
            return 3;
        }

        public override bool Equals(object obj)
        {
            // Any object that is null or not an IMeshOptimizationParameters becomes null and
            // compares false.
            return Equals(obj as IMeshOptimizationParameters);
        }
        #region Fields

        /// <summary>
        /// Clones instance.
        /// </summary>
        /// <returns>Cloned instance.</returns>
        protected virtual object DoClone()
        {
            // MemberwiseClone copies the field values, so when Tolerances is a reference type the
            // clone shares the same instance.
            return this.MemberwiseClone();
        }

        private bool _reducePoints;
        private bool _reduceElements;
        private Tolerances _tolerances;
        #endregion //Fields
    }
}
