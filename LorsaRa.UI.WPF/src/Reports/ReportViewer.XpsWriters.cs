/*
 * Renders the report template into a temporary XPS file on a background writer and makes that file
 * the viewer's document once writing succeeds. The print path instead hands its writer to the
 * progress view model. The writer of the latest refresh is kept in _refreshXpsDocumentWriter, so a
 * completion from an older refresh is discarded rather than replacing a newer document.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using LorsaRa.Common;

namespace LorsaRa.UI.WPF.Reports
{
    public partial class ReportViewer
    {
        /// <summary>
        /// Writes the report's pages into a temporary XPS file in the background; when done, the
        /// file becomes the shown XpsDocument. A cancelled or failed refresh deletes its file.
        /// </summary>
        void DoRefresh()
        {
            if (Report.Template == null)
                Report.UpdateTemplate();
            ReportTemplate template = Report.Template;
            if (template == null)
                return;

            // A fresh GUID name gives each refresh its own file, so overlapping refreshes do not
            // share a path.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xps");
            XpsDocument xps = Documents.Helper.CreateXpsDocument(path, CompressionOption.NotCompressed);
            XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xps);
            _refreshXpsDocumentWriter = writer;
            Action discard = () =>
            {
                xps.Close();
                try { File.Delete(path); }
                catch (Exception ex) { ApplicationLog.Instance.AddException(ex); }
            };
            writer.WritingCancelled += (s, e) => discard();
            writer.WritingCompleted += (s, e) =>
            {
                // A newer refresh replaces _refreshXpsDocumentWriter. Only the newest writer
                // clears it and may publish its document.
                bool current = _refreshXpsDocumentWriter == writer;
                if (current)
                    _refreshXpsDocumentWriter = null;
                if (e.Error != null)
                    ApplicationLog.Instance.AddException(e.Error);
                // A superseded write is discarded like a cancelled or failed one, leaving the
                // newer refresh's document in place.
                if (!current || e.Cancelled || e.Error != null)
                {
                    discard();
                    return;
                }
                XpsDocument = xps;
                RefreshCompleted?.Invoke(this, EventArgs.Empty);
            };
            (template.DocumentPaginator as ReportTemplate.Paginator)?.SetSkippedPageNumbers(null);
            writer.WriteAsync(template.DocumentPaginator);
        }

        /// <summary>Lets the progress view model follow the print writer.</summary>
        void PreparePrintProgress()
        {
            _progressViewModel.Writer = _printXpsDocumentWriter;
        }
    }
}
