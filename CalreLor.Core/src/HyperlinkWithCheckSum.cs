using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using LorsaRa.Common;
using LorsaRa.UI.WPF;

namespace CalreLor.Core
{
	/// <summary>
	/// Defines the hyperlink control which navigate to web pages.
	/// </summary>
	public class HyperlinkWithCheckSum : HyperlinkEx
	{
		/// <summary>
		/// Bindable so the checksum can be set from markup. Null means no checksum, and
		/// FileProvider decides what to download from that.
		/// </summary>
		public static readonly DependencyProperty CheckSumProperty = DependencyProperty.Register("CheckSum", typeof(string), typeof(HyperlinkWithCheckSum), new PropertyMetadata());

		/// <summary>
		/// Initializes an instance of the hyperlink class.
		/// </summary>
		/// <param name="inline">An Inline to add to the new Hyperlink.</param>
		public HyperlinkWithCheckSum(Inline inline)
			: base(inline)
		{
		}

		public string CheckSum
		{
			get { return (string)GetValue(CheckSumProperty); }
			set { SetValue(CheckSumProperty, value); }
		}

		/// <summary>
		/// Occurs when the RequestNavigate Event is raised.
		/// </summary>
		/// <param name="sender">The object where the event handler is attached.</param>
		/// <param name="e">The event data.</param>
		protected override void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// If CanNavigate is false, then another navigate event is already in progress. 
			// i.e. the ProcessStart is already waiting for process to start.
			if (!this.CanNavigate)
			{
				e.Handled = true;			// Set Handled to true so that WPF: doesn't do the default navigate.
				return;
			}
			this.CanNavigate = false;

			e.Handled = true;			// Set Handled to true so that WPF: doesn't do the default navigate.
			Uri uri = e.Uri;
			// Only relative URIs can need a download. The checksum lets FileProvider check whether
			// the local copy is current. Absolute URIs are always started directly.
			if (!uri.IsAbsoluteUri && FileProvider.Instance.NeedsToDownloadFile(uri.OriginalString, this.CheckSum))
				FileProvider.Instance.DownloadFileAsync(uri.OriginalString, OnDownloadCompleted);
			else
				this.NavigateToUri();
		}
		
		private void NavigateToUri()
		{
			// Reads NavigateUri rather than the event's Uri, because the download callback has no
			// event arguments.
			Uri uri = this.NavigateUri;
			ProcessStartInfo p = null;
			try
			{
				// If URI is a file on local file system, compute an absolute URI.
				if (uri.IsAbsoluteUri)
					p = new ProcessStartInfo(uri.OriginalString);
				else
					p = new ProcessStartInfo(FileProvider.Instance.GetFullPath(uri.OriginalString));

				Process.Start(p);
			}
			catch (Exception ex)
			{
				// p is still null if GetFullPath throws before the start info is built.
				this.ProcessException(ex, p);
			}
		}

		private void OnDownloadCompleted(string path, bool result)
		{
			// A failed download opens nothing.
			if (result)
				this.NavigateToUri();
		}
	}
}
