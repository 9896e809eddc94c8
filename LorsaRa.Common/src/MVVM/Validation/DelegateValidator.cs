/*
 * Adapts a delegate that takes a value and its owner and returns a string into an IValueValidator;
 * the constructor rejects a null delegate, and Validate forwards both arguments unchanged.
 */
using LorsaRa.Common;

namespace LorsaRa.Common.MVVM.Validation
{
    public class DelegateValidator :
        IValueValidator
    {

        #region Fields
        private System.Func<object, object, string> _implementation;
        #endregion

        #region Construction
        public DelegateValidator(System.Func<object, object, string> implementation)
        {
            ValidationHelper.ValidateNonNullArgument(implementation, nameof(implementation));

            _implementation = implementation;
        }

        #endregion

        #region Methods
        public string Validate(object value, object owner)
        {
            return _implementation(value, owner);
        }
        #endregion

    }
}
