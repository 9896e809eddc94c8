/*
 * Drives a ReportViewer page. It holds the current ReportSettingsData and listens weakly to its
 * property changes, then either restarts a debounce timer (AutoRefresh) or invalidates the
 * viewer's template and XPS document. Choosing a printer in the settings resolves a PrintQueue
 * from a shared, lazily built static list. The settings' available colors, staplings, page sizes
 * and duplex modes are then narrowed to what that printer reports. The viewer's PrintDelegate
 * returns that queue with a ticket filled from the settings, and the last used printer name is
 * persisted through user settings, loaded in the constructor and stored in Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Xps;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Reports;
using LorsaRa.Common.UserSettings;
using LorsaRa.UI.WPF.PropertyDefinitions;
using Events = LorsaRa.Common.Events;
using UserSettings = LorsaRa.Common.UserSettings;

namespace LorsaRa.UI.WPF.Reports
{
	public class ReportViewViewModel : SimpleViewModelBase<object>, IWeakEventListener, IHaveUserSettings
	{
		#region Creation
		/// <summary>
		/// reportViewer must be non-null. User settings are loaded only after
		/// _prefereDefaultPrinterOverLastUsed and _defaultPrinterName are set, because
		/// ProcessUserSettings reads the flag and may overwrite the default name.
		/// </summary>
		public ReportViewViewModel(ReportViewer reportViewer, string defaultPrinterName, bool prefereDefaultPrinterOverLastUsed)
		{
			ValidationHelper.ValidateNonNullArgument(reportViewer, nameof(reportViewer));

			ReportViewer = reportViewer;
			ReportViewer.PrintDelegate = DoPrintMethod;
			ReportViewer.RefreshCompleted += OnRefreshCompleted;

			_timer = new DispatcherTimer();
			_timer.Interval = new TimeSpan(0, 0, 0, 0, 1500); //Aktualisiert erst dann neu, wenn nach einer Änderung 1,5 s nichts mehr passiert ist
			_timer.Tick += OnTimerElapsed;

			// Names are matched exactly by ReceiveWeakEvent; the Available* lists are included so
			// that UpdatePrinter writing them into the settings does not itself start a refresh.
			_propertyNamesWithoutRefresh = new System.Collections.Specialized.StringCollection() { "CopyCount", "PagesPerSheet", "Printer", "OutputColor",
			"Duplexing", "PrintRange", "AvailableDuplexing", "AvailablePageSizes", "AvailableOutputColors", "AvailableStaplings", "ActualPageWithoutMarginAndBorderSize" };

			_prefereDefaultPrinterOverLastUsed = prefereDefaultPrinterOverLastUsed;
			_defaultPrinterName = defaultPrinterName;

			LorsaRa.Common.UserSettings.Helper.LoadUserSettings(this);

			NavigationConfiguration.NavigationType = NavigationType.Window;
		}

		#endregion Creation

		#region Properties

		/// <summary>
		/// When true, relevant settings changes are debounced through _timer and rebuild the
		/// report; when false they only invalidate the current template and document.
		/// </summary>
		public bool AutoRefresh
		{
			get
			{
				return _autoRefresh;
			}
			set
			{
				SetValue(nameof(AutoRefresh), _autoRefresh != value, value, ref _autoRefresh);
			}
		}

		public string Id
		{
			get
			{
				return "ReportViewViewModel";
			}
		}
		
		public string JobDescription
		{
			get
			{
				return _jobDescription;
			}
			set
			{
				SetValue(nameof(JobDescription), _jobDescription != value, value, ref _jobDescription);
			}
		}

		public ReportSettingsData ReportSettings
		{
			get
			{
				return _reportSettings;
			}
			set
			{
				SetValue(nameof(ReportSettings), !ReferenceEquals(_reportSettings, value), value, ref _reportSettings);
			}
		}

		public DataTemplate ReportSettingsTemplate
		{
			get
			{
				return _reportSettingsTemplate;
			}
			set
			{
				SetValue(nameof(ReportSettingsTemplate), !ReferenceEquals(_reportSettingsTemplate, value), value, ref _reportSettingsTemplate);
			}
		}

		public ReportViewer ReportViewer { get; private set; }

		/// <summary>
		/// Built once and shared by all instances until ClearAvailablePrinters runs. It first asks
		/// the local print server for local and connected queues. If that throws, it tries the
		/// default queue's hosting server, then the default queue alone, logging each failure. If
		/// all of this fails it falls back to an empty sequence, so the getter never returns null.
		/// </summary>
		public static IEnumerable<System.Printing.PrintQueue> AvailablePrinters
		{
			get
			{
				if (_availablePrinters == null)
				{
					try
					{
						using (var printServer = new System.Printing.LocalPrintServer())
						{
							_availablePrinters = printServer.GetPrintQueues(new[] { System.Printing.EnumeratedPrintQueueTypes.Local, System.Printing.EnumeratedPrintQueueTypes.Connections });
						}
					}
					catch (Exception e)
					{
						ApplicationLog.Instance.AddException(e);

						try
						{
							var print = System.Printing.LocalPrintServer.GetDefaultPrintQueue();
							if (print != null)
							{
								try
								{
									_availablePrinters = print.HostingPrintServer.GetPrintQueues(new[] { System.Printing.EnumeratedPrintQueueTypes.Local, System.Printing.EnumeratedPrintQueueTypes.Connections });
								}
								catch (Exception e2)
								{
									ApplicationLog.Instance.AddException(e2);
									_availablePrinters = new[] { print };
								}
							}
						}
						catch (Exception e2)
						{
							ApplicationLog.Instance.AddException(e2);
						}
					}
				}

				if (_availablePrinters == null)
				{
					_availablePrinters = Enumerable.Empty<System.Printing.PrintQueue>();
				}

				return _availablePrinters;
			}
		}

		#endregion Properties

		#region Public methods

		/// <summary>
		/// Stores user settings before anything is torn down, then unhooks the weak listener,
		/// releases the viewer's documents, delegate and report, and stops the timer; ReportViewer
		/// and _timer are null afterwards.
		/// </summary>
		public override void Clear()
		{
			LorsaRa.Common.UserSettings.Helper.StoreSettings(this);

			base.Clear();

			var reportSettings = ReportSettings;
			if (reportSettings != null)
			{
				PropertyChangedEventManager.RemoveListener(reportSettings, this, String.Empty);
			}
			ReportSettingsTemplate = null;
			ReportSettings = null;

			if (ReportViewer != null)
			{
				ReportViewer.XpsDocument = null;
				ReportViewer.Document = null;
				ReportViewer.PrintDelegate = null;

				var report = ReportViewer.Report;
				ReportViewer.Report = null;
				if (report != null)
				{
					//Damit die ReportTemplates nicht nochmals speichern
					report.Template = null;
				}

				ReportViewer = null;
			}

			if (_timer != null)
			{
				_timer.Tick -= OnTimerElapsed;
				_timer.Stop();
				_timer = null;
			}
		}

		/// <summary>
		/// Disposes each cached queue and drops the cache, so the next AvailablePrinters read
		/// queries the print server again.
		/// </summary>
		public static void ClearAvailablePrinters()
		{
			if (_availablePrinters != null)
			{
				foreach (var p in _availablePrinters)
				{
					p.Dispose();
				}

				_availablePrinters = null;
			}
		}

		/// <summary>
		/// Only the last used printer name is persisted, under the key LastUsedPrinterName.
		/// </summary>
		public void GetUserSettings(List<IUserSettings> userSettings)
		{
			LorsaRa.Common.UserSettings.Helper.Add(userSettings, "LastUsedPrinterName", _lastUsedPrinterName);
		}

		/// <summary>
		/// When the default printer is not preferred, the stored last used name, which may be null,
		/// replaces the default name that DoOnPropertyChanged assigns to settings without a
		/// printer.
		/// </summary>
		public void ProcessUserSettings(IEnumerable<IUserSettings> userSettings)
		{
			_lastUsedPrinterName = LorsaRa.Common.UserSettings.Helper.GetSettingsValue<string>(userSettings, "LastUsedPrinterName");

			if (!_prefereDefaultPrinterOverLastUsed)
			{
				_defaultPrinterName = _lastUsedPrinterName;
			}
		}

		#endregion Public methods

		#region Implementation of IWeakEventListener

		/// <summary>
		/// Reacts only to PropertyChanged from the current ReportSettings. A null or empty property
		/// name, meaning all properties changed, or a name outside _propertyNamesWithoutRefresh
		/// counts as a visual change. The event is always reported as handled.
		/// </summary>
		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (ReferenceEquals(sender, ReportSettings))
			{
				//Keine Aktualisierung bei bestimmten Properties, die fast keinen Einfluss auf das Aussehen des Reports haben
				var propertyName = Events.Helper.SinglePropertyName(e);
				if (String.IsNullOrEmpty(propertyName) || _propertyNamesWithoutRefresh.IndexOf(propertyName) < 0)
				{
					if (ReportViewer.Report != null && ReportViewer.Report.IsBusy())
					{
						//Wenn der aktuelle Report gerade erstellt wird, brechen wir das ab (könnte auch bewusst gemacht worden sein, z.B. zu lange Reports beenden
						ReportViewer.CancelRefresh();
					}

					if (AutoRefresh)
					{
						// Stop then Start restarts the interval from zero; for example, changes at
						// 0 s and 1 s lead to a single tick at 2.5 s.
						_timer.Stop();
						_timer.Start();
					}
					else
					{
						ReportViewer.InvalidateReportTemplate();
						ReportViewer.XpsDocument = null;
					}
				}

				if (propertyName == nameof(ReportSettings.Printer))
				{
					// With _printer cleared, UpdatePrinter compares against null. Any non-null
					// name therefore causes a fresh lookup, falling back to the first available
					// queue if the name is not found.
					_printer = null;
					_printerCapabilities = null;

					_lastUsedPrinterName = ReportSettings.Printer;
					UpdatePrinter();
				}
			}

			return true;
		}

		#endregion Implementation of IWeakEventListener

		#region MVVM

		/// <summary>
		/// Assigned as the viewer's PrintDelegate. Returns null when there are no settings or no
		/// resolved printer. Any exception yields null for both the queue and jobDescription. The
		/// ticket starts from the queue's user ticket, else a clone of its default ticket, else a
		/// new one, and is stored back as the user ticket. Enum values are mapped by name, so a
		/// settings member without a same-named System.Printing member throws and ends in the
		/// catch.
		/// </summary>
		protected System.Printing.PrintQueue DoPrintMethod(out string jobDescription, List<int> skippedPages)
		{
			try
			{
				jobDescription = JobDescription;

				if (ReportSettings == null)
				{
					return null;
				}

				var printer = _printer;
				if (printer == null)
				{
					return null;
				}

				System.Printing.PrintTicket ticket = null;
				ticket = printer.UserPrintTicket;
				if (ticket == null)
				{
					if (printer.DefaultPrintTicket != null)
					{
						ticket = printer.DefaultPrintTicket.Clone();
					}
					else
					{
						ticket = new System.Printing.PrintTicket();
					}
				}
				ticket.PageMediaSize = GetSelectedPageMediaSize(ReportSettings);
				ticket.PageOrientation = (System.Printing.PageOrientation)Enum.Parse(typeof(System.Printing.PageOrientation), ReportSettings.PageOrientation.ToString());
				ticket.CopyCount = ReportSettings.CopyCount;
				ticket.OutputColor = (System.Printing.OutputColor)Enum.Parse(typeof(System.Printing.OutputColor), ReportSettings.OutputColor.ToString());
				ticket.Duplexing = (System.Printing.Duplexing)Enum.Parse(typeof(System.Printing.Duplexing), ReportSettings.Duplexing.ToString());
				ticket.Stapling = (System.Printing.Stapling)Enum.Parse(typeof(System.Printing.Stapling), ReportSettings.Stapling.ToString());

				printer.UserPrintTicket = ticket;
				if (ReportViewer.Report?.Template != null)
				{
					// skippedPages is filled only when a template exists, using the print range
					// and the template's page count.
					ReportSettingsData.FillSkippedPages(ReportSettings.PrintRange, skippedPages, ReportViewer.Report.Template.PageCount);
				}

				return printer;
			}
			catch
			{
				jobDescription = null;
				return null;
			}
		}

		/// <summary>
		/// When ReportSettings is replaced, the weak listener moves from the old object to the new
		/// one, and losing the settings entirely records the old printer as last used. New settings
		/// without a printer get the default name. UpdatePrinter runs only when no queue is cached
		/// yet.
		/// </summary>
		protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
		{
			base.DoOnPropertyChanged(propertyName, newValue, oldValue);

			if (propertyName == nameof(ReportSettings))
			{
				var oldSettings = oldValue as ReportSettingsData;
				var newSettings = newValue as ReportSettingsData;

				if (oldSettings != null)
				{
					PropertyChangedEventManager.RemoveListener(oldSettings, this, String.Empty);
					if (newSettings == null && oldSettings.Printer != null)
					{
						_lastUsedPrinterName = oldSettings.Printer;
					}
				}

				if (newSettings != null)
				{
					PropertyChangedEventManager.AddListener((newValue as ReportSettingsData), this, String.Empty);
					ReportViewer.Visibility = Visibility.Visible;

					if (String.IsNullOrEmpty(newSettings.Printer))
					{
						newSettings.Printer = _defaultPrinterName;
					}

					if (_printer == null)
					{
						UpdatePrinter();
					}

					// Only a null name is replaced with the resolved queue's name; an empty
					// default name stays empty.
					if (newSettings.Printer == null)
					{
						newSettings.Printer = _printer?.Name;
					}
				}
			}
		}

		/// <summary>
		/// Back is guarded by OnCanBack; Refresh has no can-execute check and instead returns early
		/// in OnRefresh when there is no report or it is busy.
		/// </summary>
		protected override void InitCommands()
		{
			base.Commands.Add(OnRefresh, null, "Refresh", ResourceValue<string>.GetValue("Refresh"));
			base.Commands.Add(OnBack, OnCanBack, "Back", ResourceValue<string>.GetValue("Back"));
		}

		#endregion MVVM

		#region Private helpers


		/// <summary>
		/// Stopping the timer first means a manual or timed refresh also consumes any pending
		/// automatic one.
		/// </summary>
		protected virtual void RefreshTemplate()
		{
			//Neu starten
			_timer.Stop();
			ReportViewer.InvalidateReportTemplate();
			ReportViewer.Refresh();

			ReportViewer.Visibility = Visibility.Visible;
		}

		private bool OnCanBack()
		{
			var report = ReportViewer?.Report;
			return !TypeHelper.IsNull(report) && !report.IsBusy();
		}

		private void OnBack()
		{
			var report = ReportViewer?.Report;
			if (report != null && report.IsBusy())
			{
				return;
			}

			NavigateBack();
		}

		private void OnRefresh()
		{
			var report = ReportViewer.Report;
			if (report == null || report.IsBusy())
			{
				return;
			}

			//Report wird in einer anderen Culture erstellt -> Culture setzen
			_cultureDisposable = CultureSelector.Instance.SetTemporaryCulture(report.ReportSettings.ReportCulture);
			RefreshTemplate();
		}

		/// <summary>
		/// Detaches the listener during RefreshTemplate so that property changes raised while the
		/// report is rebuilt neither restart the timer nor cancel the build, then reattaches it. A
		/// busy report postpones the refresh by another full interval.
		/// </summary>
		private void OnTimerElapsed(object sender, EventArgs e)
		{
			var viewer = ReportViewer;
			if (viewer == null || viewer.Report == null)
			{
				return;
			}

			if (viewer.Report.IsBusy())
			{
				//Das kann passieren, wenn währenddessen irgend etwas passiert ist, bißchen warten :-)
				_timer.Stop();
				_timer.Start();
				return;
			}

			var reportSettings = ReportSettings;
			if (reportSettings != null)
			{
				PropertyChangedEventManager.RemoveListener(reportSettings, this, String.Empty);
			}

			RefreshTemplate();

			if (reportSettings != null)
			{
				PropertyChangedEventManager.AddListener(reportSettings, this, String.Empty);
			}
		}

		/// <summary>
		/// Each System.Printing value is cast to the settings' OutputColor by number, so both enums
		/// must share numeric values; an empty capability list clears the choice with null.
		/// </summary>
		private void EnsureOutputColors()
		{
			if (_printerCapabilities == null || ReportSettings == null)
			{
				return;
			}

			if (!_printerCapabilities.OutputColorCapability.IsNullOrEmpty())
			{
				ReportSettings.AvailableOutputColors = _printerCapabilities.OutputColorCapability.Select(c => (OutputColor)c).ToArray();
			}
			else
			{
				ReportSettings.AvailableOutputColors = null;
			}
		}

		/// <summary>
		/// Only one-sided and long-edge two-sided are ever offered; long-edge is added only when
		/// the printer lists TwoSidedLongEdge, and short-edge support is ignored.
		/// </summary>
		private void EnsureDuplexing()
		{
			if (_printerCapabilities == null || ReportSettings == null)
			{
				return;
			}

			if (_printerCapabilities.DuplexingCapability.IsNullOrEmpty() || !_printerCapabilities.DuplexingCapability.Contains(System.Printing.Duplexing.TwoSidedLongEdge))
			{
				ReportSettings.AvailableDuplexing = new[] { Duplexing.OneSided };
			}
			else
			{
				ReportSettings.AvailableDuplexing = new[] { Duplexing.OneSided, Duplexing.TwoSidedLongEdge };
			}
		}

		/// <summary>
		/// With no media list, a single Default entry is built from the printer's oriented media
		/// size if both dimensions are known; otherwise AvailablePageSizes is left unchanged. With
		/// a list, a supported size must lie within less than 2 units of a printer media size in
		/// both width and height. For example, 793.7 × 1122.5 matches a printer entry of 793 ×
		/// 1122. Width is compared only with width, so a swapped landscape entry does not match.
		/// </summary>
		private void EnsurePageSizes()
		{
			if (_printerCapabilities == null || ReportSettings == null)
			{
				return;
			}

			if (_printerCapabilities.PageMediaSizeCapability.IsNullOrEmpty())
			{
				if (_printerCapabilities.OrientedPageMediaWidth != null && _printerCapabilities.OrientedPageMediaHeight != null)
				{
					var pageSize = new PageSize(_printerCapabilities.OrientedPageMediaWidth.Value, _printerCapabilities.OrientedPageMediaHeight.Value);
					ReportSettings.AvailablePageSizes = new[] { new PageSizeWithName(ResourceValue<string>.GetValue("Default"), pageSize) };
				}             
			}
			else
			{
				var printerPageSizes = _printerCapabilities.PageMediaSizeCapability;
				var pageSizes = ReportSettingsData.SupportedPageSizes;
				if (pageSizes != null)
				{
					//Alle anzeigen, die passen
					Predicate<PageSizeWithName> predicate = (pageSize) =>
					{
						var size = pageSize.Size;
						return printerPageSizes.Any((ms) =>
						{
							if (ms.Width != null && ms.Height != null)
							{
								if (Math.Abs(ms.Width.Value - size.Width) < 2 && Math.Abs(ms.Height.Value - size.Height) < 2)
								{
									return true;
								}
							}

							return false;
						});
					};

					var supportedPageSizes = pageSizes.Where((p) => predicate(p)).ToArray();
					ReportSettings.AvailablePageSizes = supportedPageSizes;
				}
			}
		}

		/// <summary>
		/// Values are cast by number; without a stapling capability only None is offered.
		/// </summary>
		private void EnsureStamplings()
		{
			if (_printerCapabilities == null || ReportSettings == null)
			{
				return;
			}

			if (!_printerCapabilities.StaplingCapability.IsNullOrEmpty())
			{
				ReportSettings.AvailableStaplings = _printerCapabilities.StaplingCapability.Select(c => (Stapling)c).ToArray();
			}
			else
			{
				ReportSettings.AvailableStaplings = new[] { Stapling.None };
			}
		}

		/// <summary>
		/// Needs a running Application and current settings. The queue is looked up by exact,
		/// case-sensitive name only when the name differs from the cached queue's. An unknown name,
		/// or an empty one with no cached queue, falls back to the first available printer. If
		/// there is still no queue, capabilities are left as they are. Otherwise they are fetched
		/// again on each call, and a failure is logged and clears them.
		/// </summary>
		private void UpdatePrinter()
		{
			var application = Application.Current;
			if (application == null)
			{
				return;
			}

			var settings = ReportSettings;
			if (settings == null)
			{
				return;
			}

			var printerName = settings.Printer;
			if (!String.Equals(_printer?.Name, printerName))
			{
				if (!String.IsNullOrEmpty(printerName))
				{
					_printer = AvailablePrinters.FirstOrDefault(p => String.Equals(p.Name, printerName));
				}

				//Ist der Drucker, der angegeben wurde, nicht verfügbar, dann versuchen, den ersten verfügbaren Drucker zu nehmen
				if (_printer == null)
				{
					_printer = AvailablePrinters.FirstOrDefault();
				}
			}

			if (_printer != null)
			{
				try
				{
					_printerCapabilities = _printer.GetPrintCapabilities();

					if (_printerCapabilities != null)
					{
						//Mögliche Farbeinstellungen
						EnsureOutputColors();

						//Heften
						EnsureStamplings();

						//Mögliches Papier
						EnsurePageSizes();

						//Mögliche Duplex-Einstellungen
						EnsureDuplexing();
					}
				}
				catch (Exception e)
				{
					ApplicationLog.Instance.AddException(e);

					_printerCapabilities = null;
				}
			}
		}

		private void OnRefreshCompleted(object sender, EventArgs e)
		{
			// Ends the temporary culture set in OnRefresh once the viewer finishes refreshing.
			LorsaRa.Common.Helper.DisposeAndClear(ref _cultureDisposable);
		}

		/// <summary>
		/// Prefers the printer's own PageMediaSize whose size is within less than 2 units of the
		/// selected page size, taking the first match in the printer's order. Otherwise it builds a
		/// size-only PageMediaSize from the settings, as it also does when there are no
		/// capabilities or no media list.
		/// </summary>
		private System.Printing.PageMediaSize GetSelectedPageMediaSize(ReportSettingsData reportSettings)
		{
			var capabilities = _printerCapabilities;
			if (capabilities == null)
			{
				return new System.Printing.PageMediaSize(reportSettings.PageSize.Width, reportSettings.PageSize.Height);
			}

			if (capabilities.PageMediaSizeCapability.IsNullOrEmpty())
			{
				return new System.Printing.PageMediaSize(reportSettings.PageSize.Width, reportSettings.PageSize.Height);
			}
			else
			{
				var printerPageSizes = capabilities.PageMediaSizeCapability;
				var pageSize = printerPageSizes.FirstOrDefault((ms) =>
						{
							if (ms.Width != null && ms.Height != null)
							{
								if (Math.Abs(ms.Width.Value - reportSettings.PageSize.Width) < 2 && Math.Abs(ms.Height.Value - reportSettings.PageSize.Height) < 2)
								{
									return true;
								}
							}

							return false;
						});

				if (pageSize == null)
				{
					return new System.Printing.PageMediaSize(reportSettings.PageSize.Width, reportSettings.PageSize.Height);
				}
				else
				{
					return pageSize;
				}
			}
		}

		#endregion Private helpers

		#region Private fields

		private bool _autoRefresh;
		private string _jobDescription;
		/// <summary>
		/// Updated on Printer changes and when settings are dropped, and persisted by
		/// GetUserSettings.
		/// </summary>
		private string _lastUsedPrinterName;
		private ReportSettingsData _reportSettings;
		private DataTemplate _reportSettingsTemplate;
		private System.Collections.Specialized.StringCollection _propertyNamesWithoutRefresh;
		private DispatcherTimer _timer;
		private System.Printing.PrintCapabilities _printerCapabilities;
		private System.Printing.PrintQueue _printer;
		private bool _prefereDefaultPrinterOverLastUsed;
		private string _defaultPrinterName;
		/// <summary>
		/// Handle of the temporary culture from OnRefresh, disposed in OnRefreshCompleted.
		/// </summary>
		private IDisposable _cultureDisposable;
		/// <summary>
		/// Static cache shared across instances and filled by AvailablePrinters.
		/// </summary>
		private static IEnumerable<System.Printing.PrintQueue> _availablePrinters;

		#endregion Private fields
	}
}
