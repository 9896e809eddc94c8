/*
 * Base class for flow-document tables that a report fills with generated rows once its document is
 * ready. Each instance registers itself with the current report when constructed, and the report
 * later calls OnFlowDocumentReady, which runs the subclass's GenerateContent. Subclasses build
 * cells through CreateCell, SetupCellWithContent and CreateGroupCell, which take styles and
 * templates from metadata, named resources or the table's own properties. Generated row groups
 * carry a shared tag so RemoveGeneratedRowGroups can strip them, and authored groups flagged with
 * InsertBeforeGeneratedRows decide where generated rows start.
 */
using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace LorsaRa.UI.WPF.Reports
{
	#region PropertiesTable

	public abstract class PropertiesTable : Table, IReportControl
	{
		
		public static readonly DependencyProperty ShowGroupsProperty = DependencyProperty.Register(
			"ShowGroups",
			typeof(bool),
			typeof(PropertiesTable),
			new PropertyMetadata(true));

		public static readonly DependencyProperty GroupCellStyleProperty = DependencyProperty.Register(
			"GroupCellStyle",
			typeof(Style),
			typeof(PropertiesTable));

		#region GroupTemplate
		
		public static readonly DependencyProperty GroupTemplateProperty = DependencyProperty.Register(
			"GroupTemplate",
			typeof(DataTemplate),
			typeof(PropertiesTable),
			new PropertyMetadata(null));



		
		#endregion    // GroupTemplate

		public static readonly DependencyProperty ShowHeaderRowProperty = DependencyProperty.Register(
			"ShowHeaderRow",
			typeof(bool),
			typeof(PropertiesTable),
			new PropertyMetadata(true));

		public static readonly DependencyProperty HeaderCellStyleProperty = DependencyProperty.Register(
			"HeaderCellStyle",
			typeof(Style),
			typeof(PropertiesTable));

		public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register(
			"CellStyle",
			typeof(Style),
			typeof(PropertiesTable));



		#region ValueTemplate
		
		public new static readonly DependencyProperty ValueTemplateProperty = DependencyProperty.Register(
			"ValueTemplate",
			typeof(DataTemplate),
			typeof(ItemsPropertiesTable),
			new PropertyMetadata(null));



		
		#endregion    // ValueTemplate
		
		/// <summary>
		/// Attached flag read from authored TableRowGroups by GetGeneratedRowsStartIndex; because
		/// it defaults to true, a group that never sets it counts as sitting before the generated
		/// rows.
		/// </summary>
		public static readonly DependencyProperty InsertBeforeGeneratedRowsProperty = DependencyProperty.RegisterAttached(
			"InsertBeforeGeneratedRows",
			typeof(bool),
			typeof(PropertiesTable),
			new PropertyMetadata(true));

		/// <summary>
		/// Suffixes appended to a property name to form a resource key for a per-column style, so a
		/// property "Price" looks up "Price_HeaderCellStyle" or "Price_ValueCellStyle".
		/// </summary>
		public const string HeaderCellStyleSuffix = "_HeaderCellStyle";
		public const string ValueCellStyleSuffix = "_ValueCellStyle";
		/// <summary>
		/// Tag put on every group from CreateRowGroup; RemoveGeneratedRowGroups removes groups by
		/// this tag alone, so authored groups without it survive.
		/// </summary>
		private static string _rowGroupTag = "GeneratedRowGroup";

		protected abstract void GenerateContent();



		/// <summary>
		/// Registers with the report of ReportViewer.Current; if no viewer or report exists at
		/// construction time, the table is not added and that report never calls
		/// OnFlowDocumentReady on it.
		/// </summary>
		protected PropertiesTable()
		{
			Report.AddReportControl(this);
		}

		public static bool InsertBeforeGeneratedRows(DependencyObject obj)
		{
			return (bool)obj.GetValue(InsertBeforeGeneratedRowsProperty);
		}

		public static void SetInsertBeforeGeneratedRows(DependencyObject obj, bool value)
		{
			obj.SetValue(InsertBeforeGeneratedRowsProperty, value);
		}

		public bool ShowHeaderRow
		{
			get { return (bool)GetValue(ShowHeaderRowProperty); }
			set { SetValue(ShowHeaderRowProperty, value); }
		}

		public Style CellStyle
		{
			get { return (Style)GetValue(CellStyleProperty); }
			set { SetValue(CellStyleProperty, value); }
		}

		public Style HeaderCellStyle
		{
			get { return (Style)GetValue(HeaderCellStyleProperty); }
			set { SetValue(HeaderCellStyleProperty, value); }
		}

		#region ValueTemplate
		
		public new DataTemplate ValueTemplate
		{
			get { return GetValue(ValueTemplateProperty) as DataTemplate; }
			set { SetValue(ValueTemplateProperty, value); }
		}



		
		#endregion    // ValueTemplate

		public bool ShowGroups
		{
			get { return (bool)GetValue(ShowGroupsProperty); }
			set { SetValue(ShowGroupsProperty, value); }
		}

		public Style GroupCellStyle
		{
			get { return (Style)GetValue(GroupCellStyleProperty); }
			set { SetValue(GroupCellStyleProperty, value); }
		}

		#region GroupTemplate
		
		public DataTemplate GroupTemplate
		{
			get { return (DataTemplate)GetValue(GroupTemplateProperty); }
			set { SetValue(GroupTemplateProperty, value); }
		}



		
		#endregion    // GroupTemplate
		
		public void OnPageConnected()
		{
		}

		public void OnPageDisconnected()
		{
		}

		/// <summary>
		/// Content is generated only here, when the report drains its control list after the flow
		/// document is ready.
		/// </summary>
		public void OnFlowDocumentReady()
		{
			GenerateContent();
		}

		/// <summary>
		/// Null content becomes an empty string. Numeric content types are right-aligned unless the
		/// cell's style has its own direct TextAlignment setter; a null cell has no style, so
		/// numbers are right-aligned.
		/// </summary>
		public static Paragraph CreateParagraph(TableCell cell, object content, Type contentType)
		{
			string value = string.Empty;
			
			if (content is string)
				value = content as string;
			else
			{
				if (content != null)
					value = content.ToString();
			}

			Style cellStyle = cell?.Style;

			if (Common.Helper.IsNumber(contentType))
			{
				// Only setters placed directly in the style are checked, so an alignment inherited
				// through BasedOn does not count.
				if (cellStyle == null || !cellStyle.Setters.OfType<Setter>().Any(s => s.Property == Block.TextAlignmentProperty))
					return new Paragraph(new Run(value)) { TextAlignment = TextAlignment.Right };
			}

			return new Paragraph(new Run(value));
		}

		protected bool InsertBeforeGeneratedRows(TableRowGroup rowGroup)
		{
			return (bool)rowGroup.GetValue(InsertBeforeGeneratedRowsProperty);
		}

		/// <summary>
		/// Counts leading row groups whose flag is true and stops at the first false one; for flags
		/// true, true, false, true the result is 2. With no groups, or all flagged, it equals
		/// RowGroups.Count.
		/// </summary>
		protected int GetGeneratedRowsStartIndex()
		{
			int result = 0;

			if (RowGroups.Count > 0)
			{
				foreach (TableRowGroup rowGroup in RowGroups)
				{
					if (!InsertBeforeGeneratedRows(rowGroup))
						break;

					result++;
				}
			}

			return result;
		}

		/// <summary>
		/// Style priority, highest first: a metadata style for the context, then a column resource
		/// named from propertyName plus suffix, then HeaderCellStyle or CellStyle. With null
		/// metadata the metadata step is skipped.
		/// </summary>
		protected virtual TableCell CreateCell(string propertyName, MetadataCollection metadata, bool header, string context)
		{
			TableCell tableCell = new TableCell();

			Style columnStyle = GetColumnStyle(propertyName, header);

			if (header)
				tableCell.Style = GetStyle(columnStyle ?? HeaderCellStyle, Metadata.PropertiesTableHeaderCellStyle, metadata, context);
			else
				tableCell.Style = GetStyle(columnStyle ?? CellStyle, Metadata.PropertiesTableCellStyle, metadata, context);

			return tableCell;
		}

		/// <summary>
		/// A template found in metadata for this item and context wins; otherwise the table's
		/// ValueTemplate is used, which may itself be null.
		/// </summary>
		protected DataTemplate GetPropertyValueTemplate(MetadataCollection metadata, object item, string context)
		{
			DataTemplate result = Metadata.ReportTemplate.GetValue(metadata, item, context);
			if (result == null)
				result = ValueTemplate;

			return result;
		}

		protected TableRowGroup CreateRowGroup()
		{
            return new TableRowGroup() { Tag = _rowGroupTag };
		}

        protected void RemoveGeneratedRowGroups()
		{
			// Walks backwards so RemoveAt does not shift the indexes still to be visited.
			for (int i = RowGroups.Count - 1; i >= 0; i--)
			{
				if (_rowGroupTag.Equals(RowGroups[i].Tag))
					RowGroups.RemoveAt(i);
			}
		}

        /// <summary>
        /// Without a GroupTemplate the group is rendered as plain text with no content type, so it
        /// gets no numeric right alignment.
        /// </summary>
        protected virtual TableCell CreateGroupCell(object group)
		{
			TableCell tableCell = null;

			if (GroupTemplate == null)
				tableCell = new TableCell(CreateParagraph(null, group, null));
			else
				tableCell = new TableCell(Helper.LoadTemplatedContentWithBindings(GroupTemplate, group, true) as Block);

			tableCell.Style = GroupCellStyle;

			return tableCell;
		}

		/// <summary>
		/// A template yields a templated block; otherwise the allocator's paragraph is used, and
		/// when there is no allocator or it returns null, CreateParagraph builds one using the
		/// cell's style for alignment.
		/// </summary>
		protected static TableCell SetupCellWithContent(TableCell cell, DataTemplate contentTemplate, object contentDataContext, Type contentType = null, Func<object, Paragraph> paragraphAllocator = null)
		{
			//do not fallback to hard-coded templates. They do not handle IEnumerable.
			if (contentTemplate != null)
				cell.Blocks.Add(Helper.LoadTemplatedContentWithBindings(contentTemplate, contentDataContext, true) as Block);
			else
			{
				Paragraph paragraph = null;

				if (paragraphAllocator != null)
					paragraph = paragraphAllocator(contentDataContext);

				if (paragraph == null)
					paragraph = CreateParagraph(cell, contentDataContext, contentType);

				cell.Blocks.Add(paragraph);
			}

			return cell;
		}

		/// <summary>
		/// An empty or null property name yields no column style, so CreateCell falls back to the
		/// table-wide style.
		/// </summary>
		private Style GetColumnStyle(string propertyName, bool header)
		{
			if (string.IsNullOrEmpty(propertyName))
				return null;

			if (header)
				return TryFindResource(propertyName + HeaderCellStyleSuffix) as Style;

			return TryFindResource(propertyName + ValueCellStyleSuffix) as Style;
		}


		/// <summary>
		/// The metadata lookup is passed a null item, so only metadata-level and context values can
		/// match.
		/// </summary>
		private static Style GetStyle(Style defaultStyle, IMetadataKey<string, Style> metadataKey, MetadataCollection metadata, string context)
		{
			if (metadata == null)
				return defaultStyle;

			Style result = metadataKey.GetValue(metadata, null, context);
			if (result != null)
				return result;

			return defaultStyle;
		}

	}

	#endregion    // PropertiesTable
}
