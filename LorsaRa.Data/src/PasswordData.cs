/*
 * Holds the text of a password-change form and the property descriptors a form uses to show its
 * fields. Each setter passes SetValue whether the value really changed, along with the new value
 * and its backing field. AvailableProperties yields two or three descriptors, depending on
 * UseOldPassword. The override raises an extra change notice for AvailableProperties whenever that
 * flag changes.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using System.Collections.Generic;

namespace LorsaRa.Data
{
    /// <summary>
    /// Holds the entries of a password-change form: an optional old password and a new password
    /// entered twice.
    /// </summary>
    public class PasswordData : NotifyPropertyChange, IHaveAvailableProperties
    {
        public static readonly IProperty OldPasswordProperty =
            Common.PropertyDefinitions.Helper.PropertyOf<PasswordData>("OldPassword", false, false, new ResourceValue<string>("OldPassword"));

        public static readonly IProperty NewPasswordProperty =
            Common.PropertyDefinitions.Helper.PropertyOf<PasswordData>("NewPassword", false, false, new ResourceValue<string>("NewPassword"));

        /// <summary>
        /// The field is named NewPasswordProperty2, while the property it describes is
        /// NewPassword2.
        /// </summary>
        public static readonly IProperty NewPasswordProperty2 =
            Common.PropertyDefinitions.Helper.PropertyOf<PasswordData>("NewPassword2", false, false, new ResourceValue<string>("NewPassword2"));

        public string OldPassword
        {
            get { return _oldPassword; }
            // String != compares text, not references, so setting "abc" over "abc" passes false to
            // SetValue.
            set { SetValue(nameof(OldPassword), value != _oldPassword, value, ref _oldPassword); }
        }

        public string NewPassword
        {
            get { return _newPassword; }
            set { SetValue(nameof(NewPassword), value != _newPassword, value, ref _newPassword); }
        }

        public string NewPassword2
        {
            get { return _newPassword2; }
            set { SetValue(nameof(NewPassword2), value != _newPassword2, value, ref _newPassword2); }
        }

        /// <summary>
        /// The getter is an iterator, so it is evaluated again on each enumeration and reflects
        /// UseOldPassword at that moment; with the flag false it yields two descriptors.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // The old-password field is offered only when UseOldPassword is set.
                if (UseOldPassword)
                    yield return OldPasswordProperty;

                yield return NewPasswordProperty;
                yield return NewPasswordProperty2;
            }
        }

        public bool UseOldPassword
        {
            get { return _useOldPassword; }
            set { SetValue(nameof(UseOldPassword), value != _useOldPassword, value, ref _useOldPassword); }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            // The base call runs first, so listeners hear of UseOldPassword before
            // AvailableProperties.
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // AvailableProperties depends on UseOldPassword, so listeners are told it changed to
            // rebuild the visible fields.
            if (propertyName == nameof(UseOldPassword))
                this.OnPropertyChanged(nameof(AvailableProperties));
        }

        #region attributes...
        private string _oldPassword;
        private string _newPassword;
        private string _newPassword2;
        /// <summary>
        /// Defaults to false, so a new instance offers only the two new-password fields.
        /// </summary>
        private bool _useOldPassword;
        #endregion
    }
}
