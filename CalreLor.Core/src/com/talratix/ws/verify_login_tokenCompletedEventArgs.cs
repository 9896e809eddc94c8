namespace CalreLor.Core.com.talratix.ws
{
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System;
	using System.Web.Services.Protocols;
	using System.ComponentModel;

	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.4084.0")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	public partial class verify_login_tokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
	{
		private object[] results;

		internal verify_login_tokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
				base(exception, cancelled, userState)
		{
			this.results = results;
		}

		/// <remarks/>
		public bool logged_in
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((bool)(this.results[0]));
			}
		}

		/// <remarks/>
		public bool logged_inSpecified
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((bool)(this.results[1]));
			}
		}

		/// <remarks/>
		public string country
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((string)(this.results[2]));
			}
		}

		/// <remarks/>
		public string language
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((string)(this.results[3]));
			}
		}

		/// <remarks/>
		public userInfo user
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((userInfo)(this.results[4]));
			}
		}

		/// <remarks/>
		public companyInfo company
		{
			get
			{
				this.RaiseExceptionIfNecessary();
				return ((companyInfo)(this.results[5]));
			}
		}
	}
}
