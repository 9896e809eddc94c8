using System;

namespace LorsaRa.Common.Specifications
{
    /// <summary>
    /// Base classes for specification data.
    /// </summary>
    public abstract class SpecificationAreasBase : ICloneable
    {
        public object Clone()
        {
            return this.DoClone();
        }

        #region VIRTUAL METHODS
        /// <summary>
        /// Return memberwise clone of this object.
        /// </summary>
        /// <returns>Memberwise clone of this object.</returns>
        protected virtual object DoClone()
        {
            // Shallow copy: reference fields such as arrays are shared between the original and
            // the clone.
            return this.MemberwiseClone();
        }
        #endregion
    }
}
