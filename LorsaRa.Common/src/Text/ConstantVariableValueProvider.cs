/*
 * Resolves variable values from one process-wide dictionary: callers fill Variables directly, and
 * the private constructor leaves Instance as the only object of this type.
 */
using System.Collections.Generic;

namespace LorsaRa.Common.Text
{
    public class ConstantVariableValueProvider : IVariableValueProvider
    {
        #region Fields

        public static readonly ConstantVariableValueProvider Instance = new ConstantVariableValueProvider();
        public readonly Dictionary<string, object> Variables = new Dictionary<string, object>();

        #endregion Fields

        #region Constructors

        private ConstantVariableValueProvider()
        {
        }

        #endregion Constructors

        #region Public methods

        public object GetValue(string variableName)
        {
            object value;
            // An unknown name leaves value null, so a missing variable yields null instead of
            // throwing.
            Variables.TryGetValue(variableName, out value);
            return value;
        }

        #endregion Public methods
    }
}
