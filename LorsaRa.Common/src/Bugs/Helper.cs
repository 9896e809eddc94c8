/*
 * Formatting helpers for bug reports. They turn a byte amount into megabytes, map process bitness
 * to a platform label, and write an exception chain into a TextReportBuilder. For each exception
 * they write the message, the stack trace and the Data entries whose key and value are both
 * non-null, with indentation increasing for each inner exception.
 */
using System;

namespace LorsaRa.Common.Bugs
{
    public static class Helper
    {
        #region Application info Helpers

        public static string MegaBytesString(this double value)
        {
            // Example: 52,428,800 / 1,048,576 = 50, which prints as "50 MB". N0 rounds to whole
            // numbers and adds group separators in the current culture.
            return (value / (1024 * 1024)).ToString("N0") + " MB";
        }

        public static string PlatformString(bool is64Bit)
        {
            return is64Bit ? "win64" : "win32";
        }
        #endregion

        #region Exception Helpers

        public static void WriteToText(this Exception ex, TextReportBuilder builder)
        {
            // The caller's offset is saved and restored after the loop, so entries written
            // afterwards keep the original indentation.
            var level = builder.Offset;
            while (ex != null)
            {
                // Each inner exception is written one level deeper than its outer exception.
                builder.Offset++;
                builder.AddEntry("Exception", ex.Message);
                builder.AddEntry("StackTrace", ex.StackTrace);

                if (!Common.Collections.Helper.IsEmpty(ex.Data))
                {
                    // The "Exception data:" line is printed at most once, and only when an entry
                    // with a non-null key and value exists.
                    var header = true;
                    foreach (System.Collections.DictionaryEntry de in ex.Data)
                    {
                        if (de.Key != null && de.Value != null)
                        {
                            if (header)
                            {
                                builder.AppendLine("Exception data:");
                                header = false;
                            }

                            builder.AppendLine($"Key : {de.Key} Value : {de.Value}");
                        }
                    }
                }

                ex = ex.InnerException;
            }

            builder.Offset = level;
        }

        public static string TraceString(this Exception ex)
        {
            TextReportBuilder builder = new TextReportBuilder();
            WriteToText(ex, builder);

            return builder.ToString();
        }
        #endregion
    }
}
