/*
 * Logs an exception, then shows an error dialog asking whether to report it, and passes the
 * resulting Issue to the subclass's ReportIssue only when the dialog returns true. The
 * _reportingIssue flag stops another exception raised while the dialog is open from opening a
 * second dialog.
 */
#region Usings

using System;

using LorsaRa.Common.Collections;

#endregion

namespace LorsaRa.Common.Bugs
{
	public abstract class IssueReporter
	{
		public EventHandler SendingReport;

		public SystemInfo SystemInfo { get; set; }

		public AppInfo AppInfo { get; set; }

		private bool _reportingIssue;

		public void AddToLogAndSendReportAsync(Exception e, string message = null)
		{
			ApplicationLog.Instance.AddException(e);

			// The exception is logged first, so it is recorded even when this call returns early
			// because a report is already in progress.
			if (_reportingIssue)
				return;

			_reportingIssue = true;

			SendingReport?.Invoke(this, EventArgs.Empty);

			// AppInfo is refreshed on each report when app initialization exists; otherwise the
			// last value stays.
			if (AppInitialization.Instance != null)
				AppInfo = AppInitialization.Instance.GetBugReportInfo();

			if (message == null)
				message = ResourceValue<string>.GetValue("UnhandledException");

			Issue issue = new Issue(e);

			try
			{
				if (ShowAskDialog(issue, message))
					ReportIssue(issue);
			}
			finally
			{
				// Runs even if the dialog or ReportIssue throws, so later reports are not blocked.
				_reportingIssue = false;
			}
		}

		public abstract void ReportIssue(Issue issue);

		private bool ShowAskDialog(Issue issue, string message)
		{
			_reportingIssue = true;

			ApplicationErrorViewModel model = new ApplicationErrorViewModel();
			model.Header = message;
			model.WindowTitle = ApplicationInfo.Instance?.Name;
			// A null result from NavigateTo counts as a refusal.
			var result = MVVM.NavigationService.Current.NavigateTo(model, false) ?? false;

			// The text entered in the dialog becomes the description only when the user confirmed.
			if (result)
				issue.Description = model.Model;

			model.Clear();

			_reportingIssue = false;
			return result;
		}
	}
}
