/*
 * Holds one video source URI for a wizard page that shares the wizard's Data. Setting it goes
 * through SetValue, together with whether the new URI differs from the current one.
 */
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.ServerTools;
using System.Windows;

namespace CalreLor.Core.WellcomeWizard
{
	public class VideoPage : SimpleWizardSubDataBase<Data>
	{
		#region Fields
		private System.Uri _videSource;
		#endregion

		#region Construction
		public VideoPage(Data data)
			: base (data)
		{
		}
		#endregion

		#region Properties
		public System.Uri VideoSource
		{
			get
			{
				return _videSource;
			}
			set
			{
				this.SetValue("VideoSource", _videSource != value, value, ref _videSource, true);
			}
		}
		#endregion
	}
}
