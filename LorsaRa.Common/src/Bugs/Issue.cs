/*
 * Wraps a caught exception as a reportable issue. It uses the exception message as Name, stamps
 * the local creation time and takes Function from the first stack-trace line. WriteToText renders
 * a titled report into a TextReportBuilder, and WriteToLog writes the same fields to an
 * ApplicationLog. Both underline the name with an equal number of dashes, then write Function,
 * Created and Description, and finish with the exception chain.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LorsaRa.Common.Bugs
{
    public class Issue : IBugInfo
    {
        /// <summary>
        /// The exception must not be null, since its Message is read here without a check.
        /// </summary>
        public Issue(Exception e)
        {
            Exception = e;
            Name = e.Message;
            Created = DateTime.Now;
            TryParseFunctionName(e.StackTrace);
        }

        public string Description { get; set; }
        public string Name { get; private set; }
        public DateTime Created { get; private set; }
        public string Function => _functionName;
        public Exception Exception { get; private set; }

        public override string ToString()
        {
            var report = new TextReportBuilder();
            WriteToText(report);

            return report.ToString();
        }

        #region IBugInfo

        public virtual void WriteToText(TextReportBuilder builder)
        {
            //write header
            if (Name != null)
            {
                builder.AppendLine(Name);
                // Example: Name "Timeout" has 7 characters, so the underline is "-------".
                builder.AppendLine(string.Empty.PadRight(Name.Length, '-'));
                builder.AppendLine();
            }

            builder.AddEntry("Function", Function);
            builder.AddEntry("Created", Created);

            builder.AddEntry("Description", Description);
            Exception.WriteToText(builder);
        }

        public virtual void WriteToLog(ApplicationLog log)
        {
            //write header
            if (Name != null)
            {
                log.AddEntry(Name);
                log.AddEntry(string.Empty.PadRight(Name.Length, '-'));
                log.AddEntry(string.Empty);
            }

            log.AddEntry("Function", Function, 30);
            log.AddEntry("Created", Created, 30);
            log.AddEntry("Description", Description, 30);
            log.AddException(Exception);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Sets _functionName to null when there is no stack trace or no non-empty line. Otherwise
        /// it uses the first line, trimmed to a method signature when the pattern matches.
        /// </summary>
        private void TryParseFunctionName(string stackTrace)
        {
            if (stackTrace == null)
            {
                _functionName = null;
                return;
            }

            // Empty entries are removed, so a blank line can never become the first frame.
            _stackTrace = stackTrace.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            if (_stackTrace.Count > 0)
            {
                _functionName = _stackTrace[0];
                var regex = Regex.Match(_functionName, @"[^\(\s]+\([^\)]*\)");

                // When nothing matches, the whole first line is kept as the function name.
                if (regex.Success)
                    _functionName = regex.Groups[0].Value;
            }
            else
                _functionName = null;
        }
        #endregion

        private IList<string> _stackTrace;
        private string _functionName;
    }
}
