/*
 * Mails error reports and application-log dumps over SMTP to one fixed mailbox. Both send paths
 * build a MailMessage from the issue text, the joined ApplicationLog entries, or both. They attach
 * SystemInfo and AppInfo as UTF-8 text files when these render non-empty, then send
 * asynchronously. A send failure is written to ApplicationLog instead of being thrown. Dispose
 * releases the SmtpClient through a ref helper, and ReportIssue returns early once the field is
 * null.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace LorsaRa.Common.Bugs
{
    public class EmailIssueReporter : IssueReporter, IDisposable
    {
        public EmailIssueReporter(SmtpClient smtpClient)
        {
            _smtpClient = smtpClient;
        }

        /// <summary>
        /// An SmtpClient built without arguments takes its host and delivery settings from the
        /// application configuration.
        /// </summary>
        public EmailIssueReporter()
            : this(new SmtpClient())
        {
        }

        #region IIssueReporter

        public override async void ReportIssue(Issue issue)
        {
            // After Dispose clears the field, issues reported later are dropped without sending.
            if (_smtpClient == null)
                return;

            var from = "bugreports@vendor.example";
            var to = "bugreports@vendor.example";
            var title = ApplicationInfo.Instance.Name + " - Error report";

            var body = issue.ToString();
            // A blank line separates the issue report from the log dump below it.
            body += "\n\n";
            body += Common.Collections.Helper.ToText(ApplicationLog.Instance.GetEntries(), null, "\n");

            var mailMessage = new MailMessage(from, to, title, body);

            // we add system and app information to message (if possible)
            AddSystemInfoAttachment(mailMessage);
            AddApplicationInfoAttachment(mailMessage);

            try
            {
                // Callers cannot await this async void method, so every send exception is caught
                // here and logged.
                await _smtpClient.SendMailAsync(mailMessage);
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                mailMessage.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Sends only the application log entries, with the same two attachments as ReportIssue.
        /// The returned task completes once the send finishes or its failure has been logged.
        /// </summary>
        public async Task SendApplicationLogReportAsync()
        {
            var from = "bugreports@vendor.example";
            var to = "bugreports@vendor.example";
            var title = ApplicationInfo.Instance.Name + " - Application log";

            var body = Common.Collections.Helper.ToText(ApplicationLog.Instance.GetEntries(), null, "\n");

            var mailMessage = new MailMessage(from, to, title, body);

            // we add system and app information to message (if possible)
            AddSystemInfoAttachment(mailMessage);
            AddApplicationInfoAttachment(mailMessage);

            try
            {
                await _smtpClient.SendMailAsync(mailMessage);
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                mailMessage.Dispose();
            }
        }

        #region Methods

        public void Dispose()
        {
            // The field is passed by ref so the helper can clear it as well as dispose it.
            // ReportIssue depends on that through its null check.
            Common.Helper.DisposeAndClear(ref _smtpClient);
        }

        private void AddSystemInfoAttachment(MailMessage mailMessage)
        {
            // SystemInfo and AppInfo come from the IssueReporter base. A null object or empty text
            // adds no attachment.
            var info = SystemInfo?.ToString();
            if (!string.IsNullOrEmpty(info))
            {
                mailMessage.Attachments.Add(
                    new Attachment(
                        new MemoryStream(Encoding.UTF8.GetBytes(info)),
                        "SystemInfo.txt"));
            }
        }

        private void AddApplicationInfoAttachment(MailMessage mailMessage)
        {
            var info = AppInfo?.ToString();
            if (!string.IsNullOrEmpty(info))
            {
                mailMessage.Attachments.Add(
                    new Attachment(
                        new MemoryStream(Encoding.UTF8.GetBytes(info)),
                        "ApplicationInfo.txt"));
            }
        }
        #endregion

        private SmtpClient _smtpClient;
    }
}
