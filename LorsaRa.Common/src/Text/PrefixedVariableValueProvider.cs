/*
 * Passes variable lookups on to a wrapped provider only for names that begin with a given prefix,
 * removing the prefix first, so several providers can share one name space. A null or empty prefix
 * matches every name and forwards it unchanged.
 */
using System;

namespace LorsaRa.Common.Text
{
    public class PrefixedVariableValueProvider : IVariableValueProvider
    {
        #region Properties

        public string Prefix
        {
            get { return _prefix; }
        }

        public IVariableValueProvider Provider
        {
            get { return _provider; }
        }

        #endregion Properties

        #region Constructors

        public PrefixedVariableValueProvider(string prefix, IVariableValueProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            _prefix = prefix;
            _provider = provider;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Drops as many leading characters as the prefix is long without checking that they match,
        /// which is why GetValue tests StartsWith first; for example prefix "res." and name
        /// "res.Title" give "Title".
        /// </summary>
        public static string GetVariableNameWithoutPrefix(string prefix, string variableName)
        {
            if (!String.IsNullOrEmpty(prefix))
            {
                variableName = variableName.Substring(prefix.Length);
            }

            return variableName;
        }

        /// <summary>
        /// A name that does not start with the prefix gives null, which lets the next registered
        /// provider answer.
        /// </summary>
        public object GetValue(string variableName)
        {
            // The match is ordinal, so it is case-sensitive.
            if (!String.IsNullOrEmpty(Prefix) && !variableName.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return null;
            }

            variableName = GetVariableNameWithoutPrefix(Prefix, variableName);
            return Provider.GetValue(variableName);
        }

        #endregion Public methods

        #region Fields

        private string _prefix;
        private IVariableValueProvider _provider;

        #endregion Fields
    }
}
