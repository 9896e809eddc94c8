/*
 * Collects reported issues in Issues instead of sending them, so tests can inspect them.
 */
#region Usings

using System.Collections.Generic;

#endregion

namespace LorsaRa.Common.Bugs
{
	public class UnitTestIssueReporter : IssueReporter
	{
		public List<Issue> Issues { get; } = new List<Issue>();

		public override void ReportIssue(Issue issue)
		{
			Issues.Add(issue);
		}
	}
}
