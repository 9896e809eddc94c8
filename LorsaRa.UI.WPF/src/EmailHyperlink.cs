/*
 * When the base hyperlink reports an exception for its process, copies the address to the
 * clipboard and shows the NoEmailClient resource text.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using System.Diagnostics;
using System.Windows;

namespace LorsaRa.UI.WPF
{
	public class EmailHyperlink
						: HyperlinkEx
	{
		#region Protected Methods

		protected override void ProcessException(System.Exception e, ProcessStartInfo processInfo)
		{
			// Removes every "mailto:" occurrence, so only the bare address is copied.
			Clipboard.SetText(processInfo.FileName.Replace("mailto:", string.Empty));
			MessageBox.Show(ResourceValue<string>.GetValue("NoEmailClient"), ApplicationInfo.Instance.Name, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}

		#endregion //Protected Methods
	}
}
