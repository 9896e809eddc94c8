using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;
using System;
using System.Collections.Generic;
using System.Printing;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using LorsaRa.Common.WPF.Converters;
using System.Windows.Data;
using System.IO;
using Microsoft.VisualBasic.ApplicationServices;

namespace LorsaRa.UI.WPF.Reports
{
    /// <summary>Derived DocumentViewerEx for reports.</summary>
    public partial class ReportViewer: DocumentViewerEx
    {
        #region Constructors

        /// <summary>Creates the ReportViewer.</summary>
        public ReportViewer() {
            _exports = new NotifyChangeList<IReportExport>(false);
            this.CommandBindings.Add(new CommandBinding(PrintCommand, OnPrint, OnCanPrint));
            // Export shares the print can-execute rule, so it is only enabled when printing would
            // be.
            this.CommandBindings.Add(new CommandBinding(ExportCommand, OnExport, OnCanPrint));
            _progressViewModel = new ReportCancelProgressViewModel();
            // The viewer is disabled while the report template is busy. The converter inverts
            // IsBusy, and a null Report or Template along the path leaves the binding without a
            // value.
            this.SetBinding(IsEnabledProperty, new Binding("Report.Template.IsBusy") { Source = this, Mode = BindingMode.OneWay, Converter = BoolInvertConverter.Instance });
            // The newest instance becomes Current at construction, and again whenever it loads, so
            // the most recently shown viewer wins.
            ReportViewer.Current = this;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        #endregion

        #region Public properties

        /// <summary>Current ReporViewer, if any.</summary>
        public static ReportViewer Current { get; set; }

        /// <summary>Raised when a refresh has completed.</summary>
        public event EventHandler RefreshCompleted;

        /// <summary>Exports command.</summary>
        public static readonly RoutedUICommandEx ExportCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("ReportExportCommand"), null, "ReportExport", typeof(ReportViewer));

        /// <summary>Print command.</summary>
        public static readonly RoutedUICommandEx PrintCommand = new RoutedUICommandEx(ResourceValue<string>.GetValue("ReportPrint_PrintCommand"), null, "Print", typeof(ReportViewer));

        /// <summary>The xps document as a IDocumentPaginatorSource.</summary>
        public XpsDocument XpsDocument {
            get { return (XpsDocument)GetValue(XpsDocumentProperty); }
            set { SetValue(XpsDocumentProperty, value); }
        }

        /// <summary>The xps document as a IDocumentPaginatorSource.</summary>
        public static readonly DependencyProperty XpsDocumentProperty = DependencyProperty.Register("XpsDocument", typeof(XpsDocument), typeof(ReportViewer), new UIPropertyMetadata(OnXpsDocumentChanged));

        /// <summary>Report that will be printed and refreshed.</summary>
        public Report Report {
            get { return (Report)GetValue(ReportProperty); }
            set { SetValue(ReportProperty, value); }
        }

        /// <summary>Report that will be printed and refreshed.</summary>
        public static readonly DependencyProperty ReportProperty = DependencyProperty.Register("Report", typeof(Report), typeof(ReportViewer), new PropertyMetadata(OnReportChanged));

        /// <summary>Delegate to print reports. Otherwise, the default printer and default name configuration is used.</summary>
        public DoPrintDelegate PrintDelegate {
            get { return (DoPrintDelegate)GetValue(PrintDelegateProperty); }
            set { SetValue(PrintDelegateProperty, value); }
        }

        /// <summary>Delegate to print reports. Otherwise, the default printer and default name configuration is used.</summary>
        public static readonly DependencyProperty PrintDelegateProperty = DependencyProperty.Register("PrintDelegate", typeof(DoPrintDelegate), typeof(Report));

        /// <summary>Delegate to print reports. Otherwise, the default printer and default name configuration is used.</summary>
        public delegate PrintQueue DoPrintDelegate(out string jobDescription, List<int> skippedPages);

        /// <summary>Report progress view model.</summary>
        public ReportCancelProgressViewModel ProgressViewModel {
            get { return _progressViewModel; }
        }

        /// <summary>Report progress viewmodel.</summary>
        ReportCancelProgressViewModel _progressViewModel;

        /// <summary>Report progress view.</summary>
        public DataTemplate ProgressViewModelView {
            get { return (DataTemplate)GetValue(ProgressViewModelViewProperty); }
            set { SetValue(ProgressViewModelViewProperty, value); }
        }

        /// <summary>Report progress view.</summary>
        public static readonly DependencyProperty ProgressViewModelViewProperty = DependencyProperty.Register("ProgressViewModelView", typeof(DataTemplate), typeof(ReportViewer), new PropertyMetadata(null));

        /// <summary>Supported export options.</summary>
        public IList<IReportExport> Exports {
            get { return _exports; }
        }

        #endregion

        #region Public methods

        /// <summary>Refreshes the report pages.</summary>
        public void Refresh() {
            //if this is not loaded, we cannot refresh
            if (!this.IsLoaded)
                return;

            //cancel the current refresh
            CancelRefresh();

            if(Report == null) {
                return;
            }
            // Refresh failures are reported rather than thrown, because Refresh runs from property
            // change and Loaded handlers.
            try {
                DoRefresh();
            }
            catch(Exception ex) {
                AppInitialization.Instance.IssueReporter.AddToLogAndSendReportAsync(ex);
            }

            //invalidate request suggested to update the print enable
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>Cancels a current refresh scanning.</summary>
        public void CancelRefresh()
        {
            // The writer field is cleared after cancelling, so a second call does nothing and a
            // later refresh starts from no writer.
            if(_refreshXpsDocumentWriter != null) {
                _refreshXpsDocumentWriter.CancelAsync();
                _refreshXpsDocumentWriter = null;
            }
        }

        /// <summary>Invalidates the current report template, so new template memory will be used on next refresh (common case after language change).</summary>
        public void InvalidateReportTemplate()
        {
            // The template is dropped so that the next refresh builds a fresh one, which is
            // needed, for example, after a language change.
            if(Report != null)
                Report.Template = null;
        }

        /// <summary>Returns true when Print can be executed.</summary>
        public bool CanPrint
        {
            get {
                Report report = this.Report;
                // Printing needs a template, a configured printer, a document shown as a
                // FixedDocumentSequence, and a report that is not busy. Any null along the chain
                // returns false.
                if(report?.Template == null || report.ReportSettings?.Printer == null || this.Document as FixedDocumentSequence == null || report.IsBusy())
                    return false;

                return true;
            }
        }

        /// <summary>Gets the default printer name.</summary>
        /// <returns>Name of the default print queue.</returns>
        public static string GetDefaultPrinterName() {
            // The default printer name is looked up once and cached in a static field. If the
            // lookup fails, the field stays empty and the lookup is tried again on the next call.
            if(string.IsNullOrEmpty(_defaultPrinterName)) {
                try {
                    // The queue from GetDefaultPrintQueue is disposed once its name has been read.
                    // Only the name is kept.
                    using(PrintQueue pq = LocalPrintServer.GetDefaultPrintQueue())
                        _defaultPrinterName = pq.Name;
                }
                catch(Exception ex) {
                    ApplicationLog.Instance.AddException(ex);
                }
            }

            return _defaultPrinterName;
        }

        /// <summary>OnPrintCommand protected virtual override.</summary>
        protected override void OnPrintCommand()
        {
            if(!CanPrint)
                return;

            try {
                string collation = null;
                List<int> skippedPages = new List<int>();
                // PrintDelegate picks the printer; with no delegate set, the default printer is used
                // under the default job name.
                PrintQueue printer = PrintDelegate != null ? PrintDelegate(out collation, skippedPages) : LocalPrintServer.GetDefaultPrintQueue();
                // A null queue from the delegate means the user cancelled, so nothing is
                // printed.
                if(printer == null) {
                    return;
                }
                // An empty list of skipped pages is passed on as null.
                if(skippedPages.Count == 0)
                        skippedPages = null;

                // The print writer is kept in a field so that OnCancelPrintCommand can cancel
                // it. The progress view is prepared only after printing has started.
                Report.Print(collation, printer, skippedPages, null, null, out _printXpsDocumentWriter, this.Document as FixedDocumentSequence);
                PreparePrintProgress();

            }
            catch(Exception ex) {
                AppInitialization.Instance.IssueReporter.AddToLogAndSendReportAsync(ex);
            }
        }

        /// <summary>OnCancelPrintCommand protected virtual override.</summary>
        protected override void OnCancelPrintCommand()
        {
            // Cancelling is asynchronous, and the writer field is not cleared here. Requerying
            // afterwards updates the enabled state of the commands.
            if(_printXpsDocumentWriter != null)
                _printXpsDocumentWriter.CancelAsync();
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion

        #region Private methods

        /// <summary>Closes the XpsDocument safely, cancelling current refreshes and deleting the temporary file.</summary>
        protected void CloseXpsDocument()
        {
            CancelRefresh();
            this.XpsDocument = null;
        }

        /// <summary>When a new XpsDocument is set, this will update the Document to be the xps document sequence, and will close and delete the old one, if any.</summary>
        /// <param name="e">DependencyPropertyChangedEvent.</param>
        protected void OnXpsDocumentChanged(DependencyPropertyChangedEventArgs e)
        {
            XpsDocument oldXps = e.OldValue as XpsDocument;
            XpsDocument newXps = e.NewValue as XpsDocument;
            IDocumentPaginatorSource newDocument = null;
            if(newXps != null) {
                newDocument = newXps.GetFixedDocumentSequence();
                Uri u = newXps.Uri;
            }
            // The viewer is pointed at the new sequence before the old package is closed, so it
            // never shows pages from a closed document. A null new value clears the view.
            this.Document = newDocument;

            //clean up the old xps and close it
            if(oldXps != null) {
                oldXps.Close();
                try {
                    // The old document is closed on the line above before its backing file is
                    // deleted, since an open package can keep the file locked. A failed delete is
                    // only logged, so switching documents never throws.
                    File.Delete(oldXps.Uri.LocalPath);
                }
                catch(Exception ex) {
                    ApplicationLog.Instance.AddException(ex);
                }
            }
        }

        /// <summary>Can print event</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCanPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanPrint;
        }

        /// <summary>OnPrint.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            OnPrintCommand();
        }

        /// <summary>Starts refresh of loaded report pages.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ReportViewer.Current = this;
            Refresh();
        }

        /// <summary>Clears the current viewer and closes the xps document.</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Current is cleared only if it still points to this viewer, so unloading an older
            // viewer never clears a newer one.
            if (ReportViewer.Current == this)
                ReportViewer.Current = null;

            // Unloading cancels any refresh in progress and drops the document, which closes and
            // deletes its file through the change handler.
            CloseXpsDocument();
        }

        void OnExport(object sender, ExecutedRoutedEventArgs e)
        {
            try {
                // A wait cursor is shown during the export. Any exception, including a parameter
                // that is not an IReportExport, is silently swallowed.
                using(new MouseCursor(Cursors.Wait))
                    (e.Parameter as IReportExport).Export(Report);
            }
            catch { }
        }

        /// <summary>Forces to refresh when the report is assigned.</summary>
        /// <param name="d">Sender, the ReportViewer.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        static void OnRefresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ReportViewer).Refresh();
        }

        /// <summary>On XpsDocumentProperty changed, updates the document inmediately.</summary>
        /// <param name="d">Sender, the ReportViewer.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        static void OnXpsDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ReportViewer).OnXpsDocumentChanged(e);
        }

        static void OnReportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ReportViewer rv = d as ReportViewer;
            //update progress view model report too
            if(rv._progressViewModel != null) {
                rv._progressViewModel.Report = e.NewValue as Report;
            }
            rv.Refresh();
        }
        #endregion

        #region Private Members
        XpsDocumentWriter _printXpsDocumentWriter;
        XpsDocumentWriter _refreshXpsDocumentWriter;

        Size? _pageSize;
        Thickness? _pageMargin;
        IDisposable _cultureDisposable;
        NotifyChangeList<IReportExport> _exports;

        static string _defaultPrinterName;
        #endregion
    }
}
