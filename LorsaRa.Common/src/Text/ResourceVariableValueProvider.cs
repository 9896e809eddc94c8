/*
 * Answers variable lookups from a ResourceManager, using each variable name as a resource key read
 * for the culture fixed at construction. Neither the manager nor the culture changes after
 * construction.
 */
using System;
using System.Globalization;

namespace LorsaRa.Common.Text
{
    public class ResourceVariableValueProvider : IVariableValueProvider
    {
        #region Constructors

        public ResourceVariableValueProvider(System.Resources.ResourceManager resourceManager,
            CultureInfo culture)
        {
            if (resourceManager == null)
            {
                throw new ArgumentNullException(nameof(resourceManager));
            }

            _resourceManager = resourceManager;
            _culture = culture;
        }

        /// <summary>
        /// With a null culture, ResourceManager uses the current UI culture at the time of each
        /// lookup.
        /// </summary>
        public ResourceVariableValueProvider(System.Resources.ResourceManager resourceManager)
            : this(resourceManager, null)
        {
        }

        #endregion Constructors

        #region Properties

        public System.Resources.ResourceManager ResourceManager
        {
            get { return _resourceManager; }
        }

        public CultureInfo Culture
        {
            get { return _culture; }
        }

        #endregion Properties

        #region Public methods

        public object GetValue(string variableName)
        {
            // Any resource object may come back, not just strings; a key missing from every
            // fallback culture gives null.
            return ResourceManager.GetObject(variableName, Culture);
        }

        #endregion Public methods

        #region Private fields

        private System.Resources.ResourceManager _resourceManager;
        private CultureInfo _culture;

        #endregion Private fields
    }
}
