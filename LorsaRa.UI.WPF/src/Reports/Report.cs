/*
 * Builds a report's ReportTemplate through a supplied factory and writes it to printers through
 * XPS serializer writers. UpdateTemplate creates the template only while none exists, applying
 * page size and margins from ReportSettings under the report's culture; replacing Template tears
 * the old one down, clearing the sources of flow-generated elements and disposing them. Report
 * controls register through the static AddReportControl against the current viewer's report, and
 * OnFlowDocumentReady drains that list so each generates its content. The template stays locked
 * during an asynchronous write until OnExportWritingCompleted unlocks it and unhooks itself.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Reports;
using LorsaRa.UI.WPF.Documents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace LorsaRa.UI.WPF.Reports
{
	#region Report
	
	public class Report : DependencyObject
	{
		public static readonly DependencyProperty DataContextProperty =
			DependencyProperty.Register(
				"DataContext",
				typeof(object),
				typeof(Report),
				new PropertyMetadata(null));

		public static readonly DependencyProperty RespectPrintPageSizeProperty = DependencyProperty.Register(
			"RespectPrintPageSize",
			typeof(bool),
			typeof(Report),
			new UIPropertyMetadata(false));



		public static readonly DependencyProperty RespectPrintPageImageableAreaProperty = DependencyProperty.Register(
			"RespectPrintPageImageableArea",
			typeof(bool),
			typeof(Report),
			new UIPropertyMetadata(true));
			
		/// <summary>
		/// A change resets Template to null, which is what lets the next UpdateTemplate build a
		/// fresh template.
		/// </summary>
		public static readonly DependencyProperty CreateReportTemplateFuncProperty = DependencyProperty.Register(
			"CreateReportTemplateFunc",
			typeof(Func<Report, ReportTemplate>),
			typeof(Report),
			new PropertyMetadata(OnCreateReportTemplateFuncChanged));

		public static readonly DependencyProperty ReportSettingsProperty = DependencyProperty.Register("ReportSettings",
			typeof(ReportSettingsData),
			typeof(Report));



		#region ReportFilterData
		
		public static readonly DependencyProperty ReportFilterDataProperty = DependencyProperty.Register(
			"ReportFilterData",
			typeof(IEnumerable<IReportFilterData>),
			typeof(Report));



		
		#endregion    // ReportFilterData
		
		/// <summary>
		/// Replacing the value runs OnTemplateChanged, which tears down and disposes the old
		/// template.
		/// </summary>
		public static readonly DependencyProperty TemplateProperty =
			DependencyProperty.Register(
				"Template",
				typeof(ReportTemplate),
				typeof(Report),
				new PropertyMetadata(null, OnTemplateChanged));

		private PrintDialog _printDialog = null;
		/// <summary>
		/// Controls waiting for OnFlowDocumentReady; filled by the static AddReportControl and
		/// emptied when the template is rebuilt or replaced.
		/// </summary>
		private IList<IReportControl> _reportControls;

		public Report(Func<Report, ReportTemplate> createReportTemplate): this()
		{
			CreateReportTemplateFunc = createReportTemplate;
		}

		public Report()
		{
			_reportControls = new List<IReportControl>();
		}

		public static IList<DocumentType> ExportDocumentTypes
		{
			get { return Documents.Helper.SerializerDocumentTypes; }
		}

		public object DataContext
		{
			get { return this.GetValue(DataContextProperty); }
			set { this.SetValue(DataContextProperty, value); }
		}

		public ReportTemplate Template
		{
			get { return (ReportTemplate)GetValue(TemplateProperty); }
			set { SetValue(TemplateProperty, value); }
		}

		/// <summary>
		/// Does nothing while a template exists, so rebuilding needs Template to be cleared first.
		/// With ReportSettings the build runs inside a temporary culture that is restored when the
		/// using block ends.
		/// </summary>
		public void UpdateTemplate()
		{
			if (Template != null)
				return;

			if (ReportSettings == null)
				DoUpdateTemplate();
			else
			{
				using (CultureSelector.Instance.SetTemporaryCulture(ReportSettings.ReportCulture))
				{
					DoUpdateTemplate();
				}
			}
        }

		/// <summary>
		/// Created lazily on first read; a value assigned through the setter replaces it.
		/// </summary>
		public PrintDialog PrintDialog
		{
			get
			{
				if(_printDialog == null)
					_printDialog = new PrintDialog();
				return _printDialog;
			}
			set { _printDialog = value; }
		}

		public virtual bool CanPrint
		{
			get { return true; }
		}

		public virtual bool CanPrintPreview
		{
			get { return true; }
		}

		public bool RespectPrintPageSize
		{
			get { return (bool)GetValue(RespectPrintPageSizeProperty); }
			set { SetValue(RespectPrintPageSizeProperty, value); }
		}

		public bool RespectPrintPageImageableArea
		{
			get { return (bool)GetValue(RespectPrintPageImageableAreaProperty); }
			set { SetValue(RespectPrintPageImageableAreaProperty, value); }
		}

		public bool IsBusy()
		{
			if(Template == null)
				return false;

			return Template.IsBusy;
		}
		
		#region CreateReportTemplateFunc

		public Func<Report, ReportTemplate> CreateReportTemplateFunc
		{
			get { return (Func<Report, ReportTemplate>)GetValue(CreateReportTemplateFuncProperty); }
			set { SetValue(CreateReportTemplateFuncProperty, value); }
		}

		#endregion

		#region ReportFilterData
		
		public IEnumerable<IReportFilterData> ReportFilterData
		{
			get { return (IEnumerable<IReportFilterData>)GetValue(ReportFilterDataProperty); }
			set { SetValue(ReportFilterDataProperty, value); }
		}



		
		#endregion    // ReportFilterData

		public ReportSettingsData ReportSettings
		{
			get { return (ReportSettingsData)GetValue(ReportSettingsProperty); }
			set { SetValue(ReportSettingsProperty, value); }
		}

		/// <summary>
		/// Targets the report shown by ReportViewer.Current rather than a specific instance; with
		/// no current viewer or report the control is silently not registered.
		/// </summary>
		public static void AddReportControl(IReportControl reportControl)
		{
			if (ReportViewer.Current != null && ReportViewer.Current.Report != null)
				ReportViewer.Current.Report._reportControls.Add(reportControl);
		}
        
		/// <summary>
		/// Returns null, not an empty sequence, when there is no current viewer or report.
		/// </summary>
		public static IEnumerable<IReportControl> ReportControls
        {
			get
			{
				if (ReportViewer.Current != null)
				{
					Report report = ReportViewer.Current.Report;
					if (report != null)
						return report._reportControls;
				}

				return null;
			}
		}

		/// <summary>
		/// Pops controls from the end until none remain, so controls that register while another
		/// generates its content are processed in the same loop.
		/// </summary>
		public void OnFlowDocumentReady()
		{
			while (_reportControls.Count > 0)
			{
				//lastIndex could change after notification of FlowDocumentReady
				int lastIndex = _reportControls.Count - 1;
				IReportControl reportControl = _reportControls[lastIndex];

				//make sure we removed from the list
				_reportControls.RemoveAt(lastIndex);

				// Last index before and after the notification; when they differ, the control
				// added items, and Flow.RemoveGeneratedDisabledItems is given the list and both
				// indexes.
				int originalCount = _reportControls.Count - 1;
				reportControl.OnFlowDocumentReady();
				int newCount = _reportControls.Count - 1;

				if (originalCount != newCount)
					Flow.RemoveGeneratedDisabledItems(_reportControls, originalCount, newCount);
			}
		}

		public bool CanExport(string filePath)
		{
			return Documents.Helper.SerializerExists(filePath);
		}

		/// <summary>
		/// On failure the user sees a message and writer comes back null; on success it is the
		/// writer now running asynchronously.
		/// </summary>
		public void Print(string jobDescription, PrintQueue printQueue, List<int> skippedPages, PageRangeSelection? pageRangeSelection, object userState, out XpsDocumentWriter writer, FixedDocumentSequence documentSequence)
		{
			if (printQueue.CurrentJobSettings != null)
				printQueue.CurrentJobSettings.Description = jobDescription;

			writer = PrintQueue.CreateXpsDocumentWriter(printQueue);
			if (!ExportXpsDocumentAsync(writer, userState, skippedPages, printQueue.UserPrintTicket, documentSequence))
			{
				NavigationService.Current.ShowErrorMessageBox(ResourceValue<string>.GetValue("PrintingFailed"));
				writer = null;
				return;
			}
		}

		/// <summary>
		/// Page progress is scaled by PageCount + 1 and capped at 100; with 9 pages and e.Number 5
		/// the result is 500 / 10 = 50. Without a template, page progress reports 0.
		/// </summary>
		public int ComputeProgressPercentage(WritingProgressChangedEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			int progressPercentage = 0;

			switch (e.WritingLevel)
			{
				case WritingProgressChangeLevel.FixedPageWritingProgress:
					if(this.Template != null)
						progressPercentage = Math.Min((e.Number * 100) / (this.Template.PageCount + 1), 100);

					break;
				case WritingProgressChangeLevel.FixedDocumentWritingProgress:
					progressPercentage = 99;
					break;
				case WritingProgressChangeLevel.FixedDocumentSequenceWritingProgress:
					progressPercentage = 100;
					break;
			}

			return progressPercentage;
		}

		private void ValidateTemplate()
		{
			ThrowIfBusy();

			if (this.Template == null)
				throw new NotSupportedException("Template cannot be null.");
		}

		private void ExportReportTemplate(SerializerWriter writer, object userState, PageRange? pageRange, PrintTicket printTicket)
		{
			LockTemplate(true);

			writer.WritingCompleted += this.OnExportWritingCompleted;
			writer.WritingCancelled += this.OnExportWritingCompleted;

			DocumentPaginator paginator = this.Template.DocumentPaginator;
			(paginator as ReportTemplate.Paginator).SetSkippedPageNumbers(null);
			writer.WriteAsync(paginator, printTicket, userState);
		}

		private bool ExportXpsDocumentAsync(SerializerWriter writer, object userState, List<int> skippedPages, PrintTicket printTicket, FixedDocumentSequence documentSequence)
		{
			try
			{
				// With no skipped pages the prepared documentSequence is written whole; otherwise
				// the template's paginator is written with those pages left out.
				if (skippedPages == null || skippedPages.Count == 0)
				{
					LockTemplate(true);

					writer.WritingCompleted += this.OnExportWritingCompleted;
					writer.WritingCancelled += this.OnExportWritingCompleted;

					writer.WriteAsync(documentSequence, printTicket, userState);
					return true;
				}

				DocumentPaginator toExport = this.Template.DocumentPaginator;
                (toExport as ReportTemplate.Paginator).SetSkippedPageNumbers(skippedPages);

                // When every page is skipped nothing is written and the template is not locked,
                // yet the call still reports success.
                if (toExport.PageCount > 0)
				{
					LockTemplate(true);

					writer.WritingCompleted += this.OnExportWritingCompleted;
					writer.WritingCancelled += this.OnExportWritingCompleted;

					writer.WriteAsync(toExport, printTicket, userState);
				}

				return true;
			}
			catch(Exception e)
			{
				ApplicationLog.Instance.AddException(e);
				LockTemplate(false);
				writer.WritingCompleted -= this.OnExportWritingCompleted;
				writer.WritingCancelled -= this.OnExportWritingCompleted;
				return false;
			}
		}

		protected void ThrowIfBusy()
		{
			if (IsBusy())
				throw new NotSupportedException("Cannot export report when IsBusy is true.");
		}

		/// <summary>
		/// No-op when there is no template.
		/// </summary>
		protected void LockTemplate(bool doLock)
		{
			if(Template != null)
				Template.Lock(doLock);
		}

		private static void OnCreateReportTemplateFuncChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Report report = d as Report;

			report.Template = null;
		}
		
		/// <summary>
		/// Runs for both completion and cancellation: unlocks the template, detaches itself from
		/// the writer and disconnects the template's last page.
		/// </summary>
		private void OnExportWritingCompleted(object sender, EventArgs e)
		{
			LockTemplate(false);
			(sender as SerializerWriter).WritingCompleted -= this.OnExportWritingCompleted;
			(sender as SerializerWriter).WritingCancelled -= this.OnExportWritingCompleted;

			ReportTemplate template = this.Template;
			if (template != null)
				template.DisconnectLastPage();
		}

		private void ExportToXpsWritingCompleted(object sender, WritingCompletedEventArgs e)
		{
			(sender as SerializerWriter).WritingCompleted -= this.ExportToXpsWritingCompleted;

			XpsDocument xpsDocument = e.UserState as XpsDocument;

			if (e.Cancelled || e.Error != null)
			{
				if (xpsDocument != null)
				{
					xpsDocument.Close();
					File.Delete(xpsDocument.Uri.LocalPath);
				}
			}
		}

		private void DoUpdateTemplate()
		{
			// Cleared before the factory runs so controls from the previous template are not
			// notified again.
			this._reportControls.Clear();

			ReportTemplate template = CreateReportTemplateFunc == null ? null : CreateReportTemplateFunc(this);

			if (template != null)
			{
				if (this.ReportSettings != null)
				{
					PageSize size = this.ReportSettings.ActualPageSize;
					Common.Reports.Margin margin = this.ReportSettings.PageMargin;

					// Page size and margins from the settings become the template's PageSize and
					// Padding.
					template.SetValue(ReportTemplate.PageSizeProperty, new Size(size.Width, size.Height));
					template.SetValue(Control.PaddingProperty, new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom));
				}

				// The template's data context is the Report itself, so bindings inside it resolve
				// against the report's properties.
				template.Report = this;
				template.DataContext = this;
			}

			this.Template = template;
		}

		private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is ReportTemplate)
			{
				ReportTemplate oldTemplate = e.OldValue as ReportTemplate;

				(d as Report)._reportControls.Clear();

				FlowDocument oldFlowContent = oldTemplate.FlowContent;
				if (oldFlowContent != null)
				{
					// The flow-created children are copied with ToArray before the loop alters
					// them, so the enumeration does not run over a tree being changed.
					foreach (DependencyObject child in oldFlowContent.AllChildren().Where(child => Flow.IsCreatedByFlow(child)).ToArray())
					{
						if (child is ItemPropertiesTable)
						{
							(child as ItemPropertiesTable).Item = null;
							(child as ItemPropertiesTable).ItemProperties = null;
						}
						else if (child is ItemsPropertiesTable)
						{
							(child as ItemsPropertiesTable).Items = null;
							(child as ItemsPropertiesTable).ItemsProperties = null;
						}
						else if (child is TextElement)
						{
							Flow.SetItemsSource(child, null);
							Flow.SetItemTemplate(child, null);
						}
						if (child is IDisposable)
							(child as IDisposable).Dispose();
					}
						
					// After the children are released, the old document is detached from data and
					// emptied before the template is disposed.
					oldFlowContent.DataContext = null;
					oldFlowContent.Blocks.Clear();

					Flow.RemoveDisabledItems();
				}

				oldTemplate.FlowContent = null;
				oldTemplate.DataContext = null;
				(oldTemplate as ContentControl).Content = null;
				oldTemplate.Dispose();
			}
		}
	}

	#endregion    // Report
}
