/*
 * Holds the user name and password typed on a wizard login page, plus a flag for rejected login
 * data. Each one is set through SetValue along with whether it changed. Editing either credential
 * clears the flag and drops the parent data's InstallId.
 */
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.ServerTools;
using System.Windows;

namespace CalreLor.Core.WellcomeWizard
{
	public class LoginPage : SimpleWizardSubDataBase<Data>
	{
		#region Fields
		/// <summary>
		/// Read by the view after a failed login; it is cleared only by the credential-change hook
		/// below.
		/// </summary>
		private bool _loginDataInvalid;
		private string _userName;
		private string _password;
		#endregion

		#region Construction
		public LoginPage(Data data)
			: base (data)
		{
		}
		#endregion

		#region Properties
		public string UserName
		{
			get
			{
				return _userName;
			}
			set
			{
				this.SetValue("UserName", _userName != value, value, ref _userName, true);
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				this.SetValue("Password", _password != value, value, ref _password, true);
			}
		}

		public bool LoginDataInvalid
		{
			get
			{
				return _loginDataInvalid;
			}
			set
			{
				this.SetValue("LoginDataInvalid", _loginDataInvalid != value, value, ref _loginDataInvalid, true);
			}
		}
		#endregion

		#region Overrides
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			// Once the credentials are edited, an earlier rejection no longer applies, so the flag
			// is reset before the next attempt.
			if ((propertyName == "UserName") || (propertyName == "Password"))
			{
				this.LoginDataInvalid = false;
				// Make sure, new installation will be enforced
				this.ParentData.InstallId = null;
			}
		}
		#endregion
	}
}
