/*
 * Holds page and print settings for a report as change-notifying dynamic properties. The static
 * constructor creates a descriptor for each of ten settings and puts them all in the page-look
 * group. It also adds a range rule for CopyCount and a sample range text for PrintRange. Setters
 * compare before storing, and when a list of available choices is replaced, DoOnPropertyChanged
 * moves the current choice onto an allowed value. Static helpers turn a page range text into
 * skipped zero-based page indices and map a printed position to a real page index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM.Validation;
using LorsaRa.Common.Properties;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Reports
{
	/// <summary>
	/// Represents core data of report settings.
	/// </summary>
	public class ReportSettingsData : DynamicProperties, ISerializable
	{
		/// <summary>
		/// Identifies the <see cref="PageSize"/> property.
		/// </summary>
		public static readonly IProperty PageSizeProperty;

		/// <summary>
		/// Identifies the <see cref="PageMargin"/> property.
		/// </summary>
		public static readonly IProperty PageMarginProperty;

		/// <summary>
		/// Identifies the <see cref="PageOrientation"/> property.
		/// </summary>
		public static readonly IProperty PageOrientationProperty;

		/// <summary>
		/// Identifies the CopyCount property.
		/// </summary>
		public static readonly IProperty CopyCountProperty;

		/// <summary>
		/// Identifies the OutputColor property.
		/// </summary>
		public static readonly IProperty OutputColorProperty;

		/// <summary>
		/// Identifies the Printer property.
		/// </summary>
		public static readonly IProperty PrinterProperty;

		/// <summary>
		/// Identifies the ReportCulture property.
		/// </summary>
		public static readonly IProperty ReportCultureProperty;

		/// <summary>
		/// Identifies the Duplexing property.
		/// </summary>
		public static readonly IProperty DuplexingProperty;

		/// <summary>
		/// Identifies the Stapling property.
		/// </summary>
		public static readonly IProperty StaplingProperty;

		/// <summary>
		/// Identifies the PrintRange property.
		/// </summary>
		public static readonly IProperty PrintRangeProperty;

		static ReportSettingsData()
		{
			// Every setting follows the same two steps: create the descriptor, then place it in
			// the page-look group through Metadata.Group.
			PageSizeProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(PageSize), true, false, new ResourceValue<string>(nameof(Resources.PageSize)));
			Metadata.Group[PageSizeProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			PageMarginProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(PageMargin), true, false, new ResourceValue<string>(nameof(Resources.Margin)));
			Metadata.Group[PageMarginProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			PageOrientationProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(PageOrientation), true, false, new ResourceValue<string>(nameof(Resources.Orientation)));
			Metadata.Group[PageOrientationProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			CopyCountProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(CopyCount), true, false, new ResourceValue<string>(nameof(Resources.CopyCount)));
			Metadata.Group[CopyCountProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));
			// Allows 1 to int.MaxValue, the same bound the CopyCount setter enforces by rejecting
			// values not greater than 0.
			Metadata.ValueValidator[CopyCountProperty.Metadata] = new RangeValidationRule<int>(1, int.MaxValue);

			OutputColorProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(OutputColor), true, false, new ResourceValue<string>(nameof(Resources.OutputColor)));
			Metadata.Group[OutputColorProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			PrinterProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(Printer), false, false, new ResourceValue<string>(nameof(Resources.Printer)));
			Metadata.Group[PrinterProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			ReportCultureProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(ReportCulture), true, false, new ResourceValue<string>(nameof(Resources.Language)));
			Metadata.Group[ReportCultureProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			DuplexingProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(Duplexing), true, false, new ResourceValue<string>(nameof(Resources.ReportPrintMenuItem_Header)));
			Metadata.Group[DuplexingProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			StaplingProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(Stapling), true, false, new ResourceValue<string>(nameof(Resources.Stapling)));
			Metadata.Group[StaplingProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));

			PrintRangeProperty = PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(PrintRange), true, false, new ResourceValue<string>(nameof(Resources.PrintRange)));
			Metadata.Group[PrintRangeProperty.Metadata] = ResourceValue<string>.GetValue(nameof(Resources.ReportPageLookGroup));
			// The sample matches the syntax FillSkippedPages parses: comma-separated one-based
			// pages and inclusive ranges.
			Metadata.Description[PrintRangeProperty.Metadata] = "1-3,5,6";
		}

		/// <summary>
		/// Gets or sets the report culture.
		/// </summary>
		/// <value>The report culture.</value>
		public CultureInfo ReportCulture
		{
			// Resolved on first read from the culture selector when it exists and has a culture,
			// else from the current culture, and then cached. Setting null makes the next read
			// resolve it again.
			get => _reportCulture ?? (_reportCulture = (CultureSelector.Instance?.Culture) ?? CultureInfo.CurrentCulture);
			set => SetValue(nameof(ReportCulture), !Equals(value, _reportCulture), value, ref _reportCulture);
		}

		/// <summary>
		/// Gets or sets the page size.
		/// </summary>
		/// <value>The page size.</value>
		public PageSize PageSize
		{
			get => _pageSize;
			set 
			{
				// Returns early so that ActualPageSize is announced only on a real change.
				if (value.Equals(_pageSize))
				{
					return;
				}

				SetValue(nameof(PageSize), value, ref _pageSize, false);
				// ActualPageSize is derived from PageSize and PageOrientation, so its listeners
				// are told as well.
				OnPropertyChanged(nameof(ActualPageSize));
			}
		}

		/// <summary>
		/// Gets or sets the page orientation.
		/// </summary>
		/// <value>The page orientation.</value>
		public PageOrientation PageOrientation
		{
			get => _pageOrientation;
			set
			{
				if (_pageOrientation == value)
				{
					return;
				}

				SetValue(nameof(PageOrientation), value, ref _pageOrientation, false);
				OnPropertyChanged(nameof(ActualPageSize));
			}
		}

		/// <summary>
		/// Gets or sets the page margin.
		/// </summary>
		/// <value>The page margin.</value>
		public Margin PageMargin
		{
			get => _pageMargin;
			set
			{
				// Margin changes don't raise ActualPageSize, which ignores margins.
				SetValue(nameof(PageMargin), !value.Equals(_pageMargin), value, ref _pageMargin, false);
			}
		}

		/// <summary>
		/// Gets the page size with respect to orientation.
		/// </summary>
		/// <value>The size of the actual page.</value>
		public PageSize ActualPageSize
		{
			get
			{
				var size = PageSize;
				// Landscape and reverse landscape swap the sides, so a 210 by 297 size reads as
				// 297 by 210. Other orientations keep the stored size.
				switch (PageOrientation)
				{
					case PageOrientation.Landscape:
					case PageOrientation.ReverseLandscape:
						size = new PageSize(size.Height, size.Width);
						break;
				}

				return size;
			}
		}

		/// <summary>
		/// A stored value, not a computed one: the constructor seeds it from ActualPageSize, and
		/// later size or orientation changes leave it unchanged unless it is set.
		/// </summary>
		public PageSize ActualPageWithoutMarginAndBorderSize
		{
			get => _actualPageWithoutMarginAndBorderSize;
			set
			{
				if (value.Equals(_actualPageWithoutMarginAndBorderSize))
				{
					return;
				}

				SetValue(nameof(ActualPageWithoutMarginAndBorderSize), value, ref _actualPageWithoutMarginAndBorderSize, false);
			}
		}

		/// <summary>
		/// Gets or sets the copy count.
		/// </summary>
		public int CopyCount
		{
			get => _copyCount;
			set
			{
				// Throws for 0 or negative counts before anything is stored.
				ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.Greater, nameof(CopyCount));
				SetValue(nameof(CopyCount), value != _copyCount, value, ref _copyCount, false);
			}
		}

		/// <summary>
		/// Gets or sets the output color.
		/// </summary>
		public OutputColor OutputColor
		{
			get => _outputColor;
			set => SetValue(nameof(OutputColor), value != _outputColor, value, ref _outputColor, false);
		}

		/// <summary>
		/// Gets or sets the printer.
		/// </summary>
		public string Printer
		{
			get => _printer;
			set => SetValue(nameof(Printer), _printer != value, value, ref _printer, true);
		}

		/// <summary>
		/// Gets or sets the duplexing.
		/// </summary>
		public Duplexing Duplexing
		{
			get => _duplexing;
			set => SetValue(nameof(Duplexing), _duplexing != value, value, ref _duplexing, false);
		}

		/// <summary>
		/// Gets or sets the stapling.
		/// </summary>
		public Stapling Stapling
		{
			get => _stapling;
			set => SetValue(nameof(Stapling), _stapling != value, value, ref _stapling, false);
		}

		/// <summary>
		/// Gets or sets the range of the pages to be printed.
		/// </summary>
		/// <value>The print range.</value>
		public string PrintRange
		{
			get => _printRange;
			set => SetValue(nameof(PrintRange), _printRange != value, value, ref _printRange, false);
		}

		/// <summary>
		/// Gets or sets the available duplexing.
		/// </summary>
		/// <value>The available duplexing.</value>
		public Duplexing[] AvailableDuplexing
		{
			get => _availableDuplexing;
			// The comparison is by array reference, so a new array with the same items still
			// counts as a change and runs the fallback logic in DoOnPropertyChanged.
			set => SetValue(nameof(AvailableDuplexing), value != _availableDuplexing, value, ref _availableDuplexing, true);
		}

		/// <summary>
		/// Gets or sets the available page sizes.
		/// </summary>
		public PageSizeWithName[] AvailablePageSizes
		{
			get => _availablePageSizes;
			set => SetValue(nameof(AvailablePageSizes), value != _availablePageSizes, value, ref _availablePageSizes, true);
		}

		/// <summary>
		///	Gets or sets the available output colors.
		/// </summary>
		/// <value>The available output colors.</value>
		public OutputColor[] AvailableOutputColors
		{
			get => _availableOutputColors;
			set => SetValue(nameof(AvailableOutputColors), value != _availableOutputColors, value, ref _availableOutputColors, true);
		}

		/// <summary>
		/// Gets or sets the available stapling.
		/// </summary>
		/// <value>The available stapling.</value>
		public Stapling[] AvailableStaplings
		{
			get => _availableStamplings;
			set => SetValue(nameof(AvailableStaplings), value != _availableStamplings, value, ref _availableStamplings, true);
		}

		/// <summary>
		/// Gets or sets the default supported page sizes.
		/// </summary>
		public static PageSizeWithName[] SupportedPageSizes { get; set; }

		/// <summary>
		/// Fills skippedPages with the zero-based indices of pages not named in pageRange, a text
		/// of one-based pages and ranges. Empty or whitespace text leaves the list empty. Otherwise
		/// every page starts as skipped and each named page is removed, so with 6 pages "1-3,5"
		/// leaves {3, 5}. Parts that don't parse remove nothing, so text with no valid part skips
		/// every page.
		/// </summary>
		public static void FillSkippedPages(string pageRange, List<int> skippedPages, int pagesCount)
		{
			skippedPages.Clear();
			if (string.IsNullOrWhiteSpace(pageRange))
			{
				return;
			}

			for (int i = 0; i < pagesCount; i++)
			{
				skippedPages.Add(i);
			}

			pageRange = pageRange.Trim();
			var parts = pageRange.Split(new[] { ',' });
			foreach (var part in parts)
			{
				// Only a dash after the first character marks a range, so "-3" falls to the
				// single-page branch, parses as -3 and removes nothing.
				var sparators = part.IndexOf('-');
				if (sparators > 0)
				{
					var f = 0; var s = 0;
					if (int.TryParse(part.Substring(0, sparators), out f) &&
						int.TryParse(part.Substring(sparators + 1, part.Length - sparators - 1), out s))
					{
						// A range whose start exceeds its end removes nothing, and a page number
						// past pagesCount stops the loop.
						for (int i = f; i <= s; i++)
						{
							if (i > pagesCount)
							{
								break;
							}

							skippedPages.Remove(i - 1);
						}
					}
				}
				else
				{
					var page = 0;
					// Pages above pagesCount are ignored, and page 0 tries to remove -1, which is
					// never in the list.
					if (int.TryParse(part, out page) && pagesCount >= page)
					{
						skippedPages.Remove(page - 1);
					}
				}
			}
		}

		/// <summary>
		/// Maps a position in the printed sequence to a real page index by stepping over skipped
		/// pages. The loop bound grows as pageIndex grows, so skipped pages found further on are
		/// counted too. The while loop then steps past any skipped run at the result. With skipped
		/// {3, 5}, position 3 becomes 4, and with skipped {0}, position 1 becomes 2. A null list
		/// returns pageIndex unchanged.
		/// </summary>
		public static int GetPageIndex(int pageIndex, IList<int> skippedPages)
		{
			if (skippedPages != null)
			{
				for (int i = 0; i < pageIndex; i++)
				{
					if (skippedPages.Contains(i))
					{
						pageIndex++;
					}
				}

				while(skippedPages.Contains(pageIndex))
				{
					pageIndex++;
				}
			}

			return pageIndex;
		}

		/// <summary>
		/// Yields this class's ten properties first, in this order, and then the base ones.
		/// </summary>
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				yield return PrinterProperty;
				yield return PageSizeProperty;
				yield return PageOrientationProperty;
				yield return PageMarginProperty;
				yield return ReportCultureProperty;
				yield return OutputColorProperty;
				yield return DuplexingProperty;
				yield return StaplingProperty;
				yield return CopyCountProperty;
				yield return PrintRangeProperty;
				foreach (var item in base.AvailableProperties)
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Besides the base data, writes only page size, margin and orientation; the Activator
		/// reads back those same three names.
		/// </summary>
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.AddValueType(_pageSize, nameof(PageSize));
			data.AddValueType(_pageMargin, nameof(PageMargin));
			data.AddValueType(_pageOrientation, nameof(PageOrientation));
		}

		/// <summary>
		/// After the base notification, when an available-list property changes and the current
		/// choice isn't in a non-empty new list, a fallback is picked. For duplexing, stapling and
		/// output color that is OneSided, None or Color when offered, else the first entry. Page
		/// sizes are matched by Size and fall back to the first entry. The assignments go through
		/// the setters, so they raise their own notifications.
		/// </summary>
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);
			if (propertyName == nameof(AvailablePageSizes))
			{
				if (!_availablePageSizes.IsNullOrEmpty() && _availablePageSizes.IndexOf(ps => ps.Size.Equals(PageSize)) < 0)
				{
					PageSize = _availablePageSizes[0].Size;
				}
			}
			else if (propertyName == nameof(AvailableDuplexing))
			{
				if (!_availableDuplexing.IsNullOrEmpty() && !_availableDuplexing.Contains(Duplexing))
				{
					if (_availableDuplexing.Contains(Duplexing.OneSided))
					{
						Duplexing = Duplexing.OneSided;
					}
					else
					{
						Duplexing = _availableDuplexing.FirstOrDefault();
					}
				}
			}
			else if (propertyName == nameof(AvailableStaplings))
			{
				if (!_availableStamplings.IsNullOrEmpty() && !_availableStamplings.Contains(Stapling))
				{
					if (_availableStamplings.Contains(Stapling.None))
					{
						Stapling = Stapling.None;
					}
					else
					{
						Stapling = _availableStamplings[0];
					}
				}
			}
			else if (propertyName == nameof(AvailableOutputColors))
			{
				if (!_availableOutputColors.IsNullOrEmpty() && !_availableOutputColors.Contains(OutputColor))
				{
					if (_availableOutputColors.Contains(OutputColor.Color))
					{
						OutputColor = OutputColor.Color;
					}
					else
					{
						OutputColor = _availableOutputColors[0];
					}
				}
			}
		}

		/// <summary>
		/// The activator of
		/// <see cref="ReportSettingsData"/>.
		/// </summary>
		public new class Activator : DynamicProperties.Activator
		{
			/// <summary>
			/// Creates an object for arrived data.
			/// </summary>
			/// <param name="data">The data that the object,
			/// which should be created for contains.</param>
			/// <returns>A newly created object.</returns>
			public override object CreateObject(IDeserializationData data)
			{
				// Returns an instance with constructor defaults; FillProperties then overwrites
				// the page fields.
				return new ReportSettingsData();
			}

			/// <summary>
			/// Assigns the three fields directly, bypassing the setters, so no change notifications
			/// are raised. Missing values fall back to PageSize.Default, Margin.Default and
			/// Portrait.
			/// </summary>
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);
				(item as ReportSettingsData)._pageSize = data.GetPropertyValue<PageSize>(nameof(PageSize), PageSize.Default);
				(item as ReportSettingsData)._pageMargin =  data.GetPropertyValue<Margin>(nameof(PageMargin), Margin.Default);
				(item as ReportSettingsData)._pageOrientation = data.GetPropertyValue<PageOrientation>(nameof(PageOrientation), PageOrientation.Portrait);
			}
		}

		/// <summary>
		/// ActualPageWithoutMarginAndBorderSize is assigned last because ActualPageSize reads
		/// _pageSize and _pageOrientation, which must be set first.
		/// </summary>
		public ReportSettingsData()
		{
			_pageSize = PageSize.Default;
			_pageOrientation = PageOrientation.Portrait;
			_outputColor = OutputColor.Color;
			_stapling = Stapling.None;
			_copyCount = 1;
			_duplexing = Duplexing.OneSided;
			_actualPageWithoutMarginAndBorderSize = ActualPageSize;
		}

		private CultureInfo _reportCulture;
		private PageSize _pageSize;
		private PageSize _actualPageWithoutMarginAndBorderSize;
		private PageOrientation _pageOrientation;
		private Margin _pageMargin;
		private string _printer;
		private int _copyCount;
		private OutputColor _outputColor;
		private Duplexing _duplexing;
		private Stapling _stapling;
		private string _printRange;

		OutputColor[] _availableOutputColors;
		Stapling[] _availableStamplings;
		private PageSizeWithName[] _availablePageSizes;
		private Duplexing[] _availableDuplexing;
	}
}
