/*
 * Writes a string as one raw job to a named printer through the spooler's calls in winspool, so
 * the bytes reach the printer without passing through its driver. SendStringToPrinter encodes the
 * text, opens the printer, starts a document of data type RAW, writes the bytes inside a single
 * page, ends the page and the document, and closes the handle in a finally once it has been
 * opened.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using LorsaRa.Common;

namespace CalreLor.Core.Report.LabelPrint
{
    /// <summary>
    /// Sends a printer job as raw bytes, past the printer driver, through the Windows spooler.
    /// </summary>
    public static class RawPrintHelper
    {
        /// <summary>
        /// Sequential Unicode layout so it marshals as the spooler's level-1 document info, the
        /// level passed to StartDocPrinter; the field order must stay name, output file, data type,
        /// and a null OutputFile sends the job to the printer's port rather than to a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo
        {
            public string DocName;
            public string OutputFile;
            public string DataType;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printer, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printer);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr printer, int level, [In] DocInfo docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr printer);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr printer, byte[] bytes, int count, out int written);

        /// <summary>
        /// The text goes in the system's ANSI code page. True when every byte was handed to the spooler.
        /// </summary>
        public static bool SendStringToPrinter(string printerName, string documentName, string text)
        {
            // Characters the code page lacks are replaced. Null text becomes zero bytes, and the
            // final comparison 0 == 0 then returns true.
            var bytes = Encoding.Default.GetBytes(text ?? string.Empty);
            var written = 0;
            try
            {
                // On failure the inner try has not started, so ClosePrinter is not called for a
                // handle that was never opened.
                if (!OpenPrinter(printerName, out var printer, IntPtr.Zero))
                    return false;
                try
                {
                    // StartDocPrinter returns the job id, 0 on failure; returning here still runs
                    // the finally and closes the printer.
                    if (StartDocPrinter(printer, 1, new DocInfo { DocName = documentName, DataType = "RAW" }) == 0)
                        return false;
                    // If the page cannot start nothing is written and written stays 0, but the
                    // document is still ended; the result is then false unless the text was empty.
                    if (StartPagePrinter(printer))
                    {
                        WritePrinter(printer, bytes, bytes.Length, out written);
                        EndPagePrinter(printer);
                    }
                    EndDocPrinter(printer);
                }
                finally
                {
                    ClosePrinter(printer);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from marshalling or the spooler calls are logged and reported as
                // false instead of reaching the caller.
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
            // True only when the spooler accepted the whole buffer: 250 encoded bytes with 250
            // written gives true, a partial write of 200 gives false.
            return written == bytes.Length;
        }
    }
}
