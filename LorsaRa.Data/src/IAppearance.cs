using System;
using LorsaRa.Common.Collections;

namespace LorsaRa.Data
{
    /// <summary>
    /// Interface for providing appearance (label, tag, etc) for objects. Normally implemented for columns and controls.
    /// </summary>
    public interface IAppearance : ICloneable
    { 
        /// <summary>
        /// Label that can hold a separate value for each culture.
        /// </summary>
        IMultiCulture<string> Name{get;}
        /// <summary>
        /// Free-form extra data attached to the appearance.
        /// </summary>
        object Tag{get;}
    }
}
