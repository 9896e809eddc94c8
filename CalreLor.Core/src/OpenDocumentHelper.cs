#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using LorsaRa.Products;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

#endregion

namespace CalreLor.Core
{
	public static class OpenDocumentHelper
	{
		#region Constants

		/// <summary>
		/// These values are indexes into CellFormats in GenerateStyleSheet and must be kept in step
		/// with that list.
		/// </summary>
		public const int StyleIndexBold = 1;
		public const int StyleIndexCenter = 2;
		public const int StyleIndexHyperlink = 6;

		#endregion

		#region Static methods

		public static void Open(string fileName)
		{
			// With no WPF application running, for example in batch or test use, the file is not
			// opened.
			if (Application.Current == null)
				return;

			try
			{
				var start = new ProcessStartInfo(fileName) { WindowStyle = ProcessWindowStyle.Normal };

				// Launches the file with its associated program through the shell. Failures are
				// logged and not rethrown.
				Process.Start(start);
			}
			catch
				(Exception exc)
			{
				LorsaRa.Common.ApplicationLog.Instance.AddException(exc);
			}
		}

		public static SpreadsheetDocument CreateDocument(string fileName, string sheetName, out WorkbookPart workbookPart,
            out Worksheet workSheet)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullOrEmptyArgument(fileName, nameof(fileName));

			// The caller owns the returned document and must save and dispose it. Create
			// overwrites an existing file.
			SpreadsheetDocument document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook);
			workbookPart = document.AddWorkbookPart();
			workbookPart.Workbook = new Workbook();

			// If the sheet name is null or empty, no worksheet or Sheets element is created and
			// workSheet is returned as null.
			if (!string.IsNullOrEmpty(sheetName))
			{
				WorksheetPart part = workbookPart.AddNewPart<WorksheetPart>();

				part.Worksheet = new Worksheet(new SheetData());
				workSheet = part.Worksheet;

				Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
				Sheet sheet = new Sheet
				{
					Id = workbookPart.GetIdOfPart(part),
					SheetId = 1,
					Name = sheetName
				};

				sheets.Append(sheet);
			}
			else
			{
				workSheet = null;
			}

			return document;
		}

		public static Row GetRow(this Worksheet worksheet, uint rowIndex)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(worksheet, nameof(worksheet));

			var sheetData = worksheet.GetFirstChild<SheetData>();
			// Rows are matched by RowIndex only. A new row is always appended, so callers must
			// request rows in ascending order to keep SheetData sorted.
			var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
			if (row != null)
				return row;

			row = new Row
			{
				RowIndex = rowIndex
			};

			sheetData.Append(row);

			return row;
		}

		public static Cell GetCell(this Worksheet worksheet, uint rowIndex, string columnName)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(worksheet, nameof(worksheet));
			LorsaRa.Common.ValidationHelper.ValidateNonNullOrEmptyArgument(columnName, nameof(columnName));

			var row = GetRow(worksheet, rowIndex);
			if (row == null)
				return null;

			string cellReference = columnName + rowIndex;

			// If there is not a cell with the specified column name, insert one.  
			var cell = row.Elements<Cell>().FirstOrDefault(c => String.Compare(c.CellReference.Value, cellReference, true) == 0);
			if (cell != null)
				return cell;

			// Cells must be in sequential order according to CellReference. Determine where to insert the new cell.
			foreach (Cell currentCell in row.Elements<Cell>())
			{
				// A shorter reference can never follow the new one, so it is skipped before
				// comparing. This keeps "B1" before "AA1", which a plain string comparison would
				// get wrong.
				if (currentCell.CellReference.Value.Length < cellReference.Length)
					continue;

				// A longer reference always follows the new one. References of the same length are
				// ordered by a case-insensitive comparison. The new cell goes before the first
				// reference that sorts after it.
				if (currentCell.CellReference.Value.Length == cellReference.Length && string.Compare(currentCell.CellReference.Value, cellReference, true) <= 0)
					continue;

				cell = new Cell
				{
					CellReference = cellReference
				};

				row.InsertBefore(cell, currentCell);

				return cell;
			}

			// No existing cell sorts after the new reference (or the row is empty), so it goes at
			// the end.
			cell = new Cell
			{
				CellReference = cellReference
			};

			row.Append(cell);

			return cell;
		}

		public static string NextColumnName(string columnName)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullOrEmptyArgument(columnName, nameof(columnName));

			char[] chars = columnName.ToArray();
			// Works like an odd counter in base 26. A trailing run of 'Z' carries into the nearest
			// non-'Z' letter to its left; "AZ" gives "BA" and "Z" gives "AA".
			if (chars[chars.Length - 1] == 'Z')
			{
				for (int index = chars.Length - 2; index >= 0; index--)
				{
					if (chars[index] != 'Z')
					{
						chars[index]++;
						for (int i = index + 1; i < chars.Length; i++)
						{
							chars[i] = 'A';
						}
						return new string(chars, 0, chars.Length);
					}
				}

				// Every letter was 'Z', so the name grows by one letter with all 'A's; "ZZ" gives
				// "AAA".
				chars = new char[chars.Length + 1];
				for (int i = 0; i < chars.Length; i++)
				{
					chars[i] = 'A';
				}

				return new string(chars, 0, chars.Length);
			}

			// Assumes uppercase A to Z input. Any other last character is simply incremented as a
			// char.
			chars[chars.Length - 1]++;

			return new string(chars, 0, chars.Length);
		}

		public static void SetValue(this Cell cell, object value)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(cell, nameof(cell));

			if (value == null)
			{
				// Null clears the value but leaves the previous DataType in place.
				cell.CellValue = null;
				return;
			}

			if (value is string)
			{
				cell.CellValue = new CellValue((string) value);
				cell.DataType = new EnumValue<CellValues>(CellValues.String);
			}
			else if (value is double)
			{
				// The invariant culture keeps the decimal point a dot, as the file format
				// requires, whatever the user's locale is.
				cell.CellValue = new CellValue(((double) value).ToString(CultureInfo.InvariantCulture));
				cell.DataType = new EnumValue<CellValues>(CellValues.Number);
			}
			else if (value is int)
			{
				cell.CellValue = new CellValue(((int) value).ToString(CultureInfo.InvariantCulture));
				cell.DataType = new EnumValue<CellValues>(CellValues.Number);
			}
			else if (value != null)
			{
				cell.CellValue = new CellValue(value.ToString());
				cell.DataType = new EnumValue<CellValues>(CellValues.String);
			}
		}

		public static void GenerateStyleSheet(this WorkbookPart workBookPart)
		{
			Stylesheet styleSheet = GenerateStyleSheet();

			// This adds a new styles part on each call, so it should be called once per workbook,
			// before the StyleIndex values are relied on.
			WorkbookStylesPart workbookStylesPart = workBookPart.AddNewPart<WorkbookStylesPart>();
			workbookStylesPart.Stylesheet = styleSheet;
		}

		public static void GenerateColumns(this Worksheet workSheet, uint row, int count)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(workSheet, nameof(workSheet));

			string columnName = "A";
			var columns = new Column[count];
			for (uint i = 0; i < count; i++)
			{
				var cell = GetCell(workSheet, row, columnName);
				var width = 0d;
				// Only string cells are measured. Numbers, missing values and empty text fall back
				// to a width of 25.
				if (cell.DataType != null && cell.DataType.HasValue && cell.DataType.Value == CellValues.String)
					width = Measure(cell.CellValue.InnerText);

				if (width == 0)
					width = 25;

				if (width > 0)
				{
					columns[i] = new Column
					{
						Min = i + 1,
						Max = i + 1,
						Width = width,
						CustomWidth = true
					};
				}

				columnName = NextColumnName(columnName);
			}

			// Columns must come before SheetData in the worksheet, so it is inserted as the first
			// child rather than appended.
			workSheet.InsertAt(new Columns(columns), 0);
		}

		public static void AddHeaders(Worksheet workSheet, IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty> properties, uint rowIndex, string columnName)
		{
			// The first header is bold only, while each later header uses style 3, which is bold
			// and centred.
			uint styleIndex = StyleIndexBold;
			foreach (var property in properties)
			{
				var cell = GetCell(workSheet, rowIndex, columnName);
				cell.SetValue(LorsaRa.Common.PropertyDefinitions.Helper.NameWithQualityFromMetadata(property, null, null));
				cell.StyleIndex = styleIndex;

				// Center and bold
				styleIndex = 3;

				columnName = NextColumnName(columnName);
			}
		}

		public static string GetHyperlinkValue(Product product)
		{
			LorsaRa.Common.ValidationHelper.ValidateNonNullArgument(product, nameof(product));

			var catalogNumber = LorsaRa.Common.Collections.Helper.Value<string>(product, Helper.CatalogNumberProperty);
			var hyperlink = DeploymentManager.Instance.ServerConfiguration.WebPageSearch + catalogNumber;
			try
			{
				if (hyperlink.StartsWith(@"//"))
					hyperlink = hyperlink.Substring(2);

				if (hyperlink.StartsWith(@"www."))
					hyperlink = @"http://" + hyperlink;
			}
			catch
				(Exception exc)
			{
				LorsaRa.Common.ApplicationLog.Instance.AddException(exc);
			}

			// Only the concatenated string is escaped, so characters in the catalog number that
			// are not allowed in a URI are percent-encoded.
			return Uri.EscapeUriString(hyperlink);
		}

		public static void SetCellValueToHyperlink(Product product, Cell cell, WorkbookPart workbookPart, WorksheetPart worksheetPart)
		{
			var hyperlink = GetHyperlinkValue(product);

			// Get catalog number
			var catalogNumber = Helper.GetCatalogNumberOrName(product) ?? string.Empty;

			// Remove all the spaces
			catalogNumber = Regex.Replace(catalogNumber, @"\s+", string.Empty);

			// Check if the current workSheetPart contains hyperlinks.
			var workSheetHyperlinks = worksheetPart.Worksheet.Descendants<Hyperlinks>().FirstOrDefault();

			// If the current worksheet does not contain any hyper link add one.
			if (workSheetHyperlinks == null)
			{
				workSheetHyperlinks = new Hyperlinks();
				worksheetPart.Worksheet.AppendChild(workSheetHyperlinks);
			}

			// The relationship id is a letter prefix followed by the catalog number without
			// whitespace. Repeated catalog numbers share a single relationship.
			var relationshipId = "hl" + catalogNumber;
			workSheetHyperlinks.Append(new Hyperlink { Reference = cell.CellReference.Value, Id = relationshipId });

			// Check if the hyper link relationship already exists.
			var hpl = worksheetPart.HyperlinkRelationships.FirstOrDefault(hr => hr.Id == relationshipId);

			// If not than add the hyper link.
			if (hpl == null)
				worksheetPart.AddHyperlinkRelationship(new Uri(hyperlink, UriKind.Absolute), true, relationshipId);

			// Get workbookPart's shared string part.
			var shareStringPart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

			// If there is not a shared string part than add one.
			if (shareStringPart == null)
				shareStringPart = workbookPart.AddNewPart<SharedStringTablePart>();

			// Check if the string exists or add it to the shared string part.
			int index = EnsureSharedStringItem(catalogNumber, shareStringPart);

			// Set the value of the cell to be the index of the new string.
			cell.CellValue = new CellValue(index.ToString());

			cell.DataType = new EnumValue<CellValues>(CellValues.SharedString);

			// Apply hyperlink style
			cell.StyleIndex = StyleIndexHyperlink;
		}

		private static int EnsureSharedStringItem(string text, SharedStringTablePart shareStringPart)
		{
			// The position in the table is the shared string index written to the cell, so items
			// are only ever appended and never reordered.
			if (shareStringPart.SharedStringTable == null)
				shareStringPart.SharedStringTable = new SharedStringTable();

			// Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
			int index = 0;
			foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
			{
				// Matches on exact, case-sensitive text, so an existing item is reused instead of
				// duplicated.
				if (item.InnerText == text)
					return index;

				index += 1;
			}

			// The text does not exist in the part. Create the SharedStringItem and return its index.
			shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));

			return index;
		}

		private static double Measure(string text)
		{
            var measurement = _textMeasurement.Measure(text, null, 11d, LorsaRa.Modelling.Materials.FontWeights.Bold, LorsaRa.Modelling.Materials.FontStyles.Normal, 0d, 1d);
            // The measured width is in metres, so it is turned into WPF points before the 7-pixel
            // digit width scaling.
            var value = measurement.Width * LorsaRa.Common.Helper.MeterToWPFPoint / 7 * 256;

            // Converts a pixel width into Excel character units: 7 is the assumed max digit width
            // in pixels, 256ths are the file's unit, and the 128/7 term removes padding. Example:
            // 70 px gives 70/7*256 = 2560, then (2560 - 18.29)/256 + 0.2 = 10.13 after rounding to
            // two places.
            return (double) decimal.Round((decimal) ((value - 128d / 7) / 256) + 0.2m, 2);
		}

		private static Stylesheet GenerateStyleSheet()
		{
			return new Stylesheet(
				new Fonts(
					new Font( // Index 0 - The default font.
						new FontSize { Val = 11 },
						new Color { Rgb = "000000" },
						new FontName { Val = "Calibri" }),

					new Font( // Index 1 - The bold font.
						new Bold(),
						new FontSize { Val = 11 },
						new Color { Rgb = "000000" },
						new FontName { Val = "Calibri" }),

					new Font( // Index 2 - Red text
						new FontSize { Val = 11 },
						new Color { Rgb = "AA0000" },
						new FontName { Val = "Calibri" })
					,

					new Font( // Index 3 - Green text
						new FontSize { Val = 11 },
						new Color { Rgb = "00AA00" },
						new FontName { Val = "Calibri" })
					,

					new Font(  // Index 4 - Hyperlink
						new FontSize { Val = 11 },
						new Color { Rgb = "0000AA" },
						new FontName { Val = "Calibri" },
						new Underline())
				),

				new Fills(
					new Fill( // Index 0 - The default fill.
						new PatternFill { PatternType = PatternValues.None })
				),

				new Borders(
					new Border( // Index 0 - The default border.
						new LeftBorder(),
						new RightBorder(),
						new TopBorder(),
						new BottomBorder(),
						new DiagonalBorder())
					),

				new CellFormats(
					new CellFormat { FontId = 0 }, // Index 0 - The default cell style. If a cell does not have a style index applied it will use this style combination instead

					// Index 1 - Bold
					new CellFormat { FontId = 1, ApplyFont = true },

					// Index 2 - Center and normal weight
					new CellFormat(CreateCenterAlignment()) { FontId = 0, ApplyFont = true },

					// Index 3 - Center and Bold
					new CellFormat(CreateCenterAlignment()) { FontId = 1, ApplyFont = true },

					// Index 4 - Center and red
					new CellFormat(CreateCenterAlignment()) { FontId = 2, ApplyFont = true },

					// Index 5 - Center and green
					new CellFormat(CreateCenterAlignment()) { FontId = 3, ApplyFont = true },

					// Index 6 - Hyperlink
					new CellFormat { FontId = 4, ApplyFont = true })
				);
		}

		private static Alignment CreateCenterAlignment()
		{
			return new Alignment
			{
				Horizontal = HorizontalAlignmentValues.Center,
				Vertical = VerticalAlignmentValues.Center
			};
		}

		#endregion

		#region Fileds 

		private static LorsaRa.Modelling.WPF.Scene.TextMeasurement _textMeasurement = new LorsaRa.Modelling.WPF.Scene.TextMeasurement("Calibri");

		#endregion

	}
}
