/*
 * Holds process-wide startup state reached through a static Instance: the issue reporter,
 * per-context quality maps, DPI scaling, task schedulers for the main thread and background work,
 * and the user settings. User settings round-trip as XML. ParseUserSettings fills the UserSettings
 * dictionary through a lazily built reader and then raises UserSettingsLoaded, and
 * SerializeUserSettings turns the dictionary back into text through a lazily built writer. Init
 * must run on the UI thread before the schedulers are read, and Clear is the shutdown counterpart
 * that flushes the application log. The generic subclass gives derived types a typed Instance over
 * the same static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
	public class AppInitialization
	{
		/// <summary>
		/// Shared across the process and never assigned in this class; the generic
		/// AppInitialization&lt;I&gt;.Instance reads and writes this same field.
		/// </summary>
		public static AppInitialization Instance;

		// Specific qualities for context configuration.
		private Dictionary<IContext<Guid>, IEnumerable<IQuality>> _contextToQualities;

		// Specific quality for context display.
		private Dictionary<IContext<Guid>, IQuality> _contextToDisplayQuality;

		/// <summary>
		/// The writer and reader are created on first access of their properties, not in the
		/// constructor.
		/// </summary>
		private XML.Writer _userSettingsWriter;
		private XML.Reader _userSettingsReader;
		/// <summary>
		/// Defaults to 1, which means 96 DPI (see Dpi).
		/// </summary>
		private double _dpiRatio = 1;
		private TaskScheduler _mainThreadTaskScheduler;
		private TaskScheduler _backgroundTaskScheduler;
		/// <summary>
		/// Set by ParseUserSettings whether or not the text parsed, and reported by
		/// IsUserSettingsLoaded.
		/// </summary>
		private bool _userSettingsLoaded;

		public AppInitialization(Bugs.IssueReporter issueReporter)
		{
			ValidationHelper.ValidateNonNullArgument(issueReporter, nameof(issueReporter));
			IssueReporter = issueReporter;
			_contextToDisplayQuality = new Dictionary<IContext<Guid>, IQuality>();
			_contextToQualities = new Dictionary<IContext<Guid>, IEnumerable<IQuality>>();

			UserSettings = new Dictionary<string, IEnumerable<IUserSettings>>();
		}

		public event EventHandler UserSettingsLoaded;

		public Dictionary<string, IEnumerable<IUserSettings>> UserSettings { get; private set; }

		public XML.Writer UserSettingsWriter
		{
			get
			{
				// The field must be assigned before InitializeUserSettingsWriter is called,
				// because that method registers serializers on _userSettingsWriter directly.
				if (_userSettingsWriter == null)
				{
					_userSettingsWriter = new XML.Writer();
					InitializeUserSettingsWriter();
				}
				return _userSettingsWriter;
			}
		}

		public Reader UserSettingsReader
		{
			get
			{
				if (_userSettingsReader == null)
				{
					// The field is set before InitializeUserSettingsReader runs because that
					// method reads UserSettingsReader again; if the field were still null, the
					// getter would recurse.
					_userSettingsReader = new Reader();
					InitializeUserSettingsReader();
				}
				return _userSettingsReader;
			}
		}

		public double DpiRatio
		{
			get { return _dpiRatio; }
			set
			{
				// Only ratios above zero are accepted, so Dpi stays positive.
				ValidationHelper.ValidateArgument(value, 0.0, ComparisonOperators.Greater, nameof(DpiRatio));
				_dpiRatio = value;
			}
		}

		/// <summary>
		/// Scales the 96 DPI baseline: a ratio of 1.5 gives 144.
		/// </summary>
		public double Dpi => 96 * _dpiRatio;

		public TaskScheduler MainThreadTaskScheduler
		{
			get { return _mainThreadTaskScheduler; }
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, nameof(MainThreadTaskScheduler));
				_mainThreadTaskScheduler = value;
			}
		}

		public Dictionary<IContext<Guid>, IQuality> ContextToDisplayQuality => _contextToDisplayQuality;

		public Dictionary<IContext<Guid>, IEnumerable<IQuality>> ContextToQualities => _contextToQualities;

		public TaskScheduler BackgroundTaskScheduler
		{
			get { return _backgroundTaskScheduler; }
			set
			{
				ValidationHelper.ValidateNonNullArgument(value, nameof(BackgroundTaskScheduler));
				_backgroundTaskScheduler = value;
			}
		}

		public Bugs.IssueReporter IssueReporter { get; }

		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void InitUI()
		{
		}

		public virtual void Init()
		{
			// FromCurrentSynchronizationContext throws when the thread has no synchronization
			// context, so such threads use the current scheduler instead.
			if (SynchronizationContext.Current == null)
			{
				_mainThreadTaskScheduler = TaskScheduler.Current;
			}
			else
			{
				// Create a TaskScheduler for the UI thread.
				_mainThreadTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
			}

			// Background work goes to the default thread-pool scheduler.
			_backgroundTaskScheduler = TaskScheduler.Default;
		}

		public virtual void Clear()
		{
			try
			{
				// The log is written to disk first, so an exception caught below is added to the
				// log after the file was saved.
				ApplicationLog.Instance.SaveToFile();
				ResourceValue<string>.ClearResources();
				ResourceValue<string>.ClearResourceSets();
				(IssueReporter as IDisposable)?.Dispose();
			}
			catch (Exception exc)
			{
				ApplicationLog.Instance.AddException(exc);
			}
		}

		/// <summary>
		/// Replaces the in-memory settings with those parsed from the XML text; null or empty text
		/// leaves the dictionary empty. The loaded flag is set and UserSettingsLoaded is raised
		/// even when parsing fails, so listeners run once per call either way.
		/// </summary>
		public void ParseUserSettings(string userSettingsText)
		{
			UserSettings.Clear();
			_userSettingsLoaded = true;

			Dictionary<string, IEnumerable<IUserSettings>> loaded = null;
			try
			{
				if (!string.IsNullOrEmpty(userSettingsText))
				{
					// DTD processing is prohibited for the incoming XML.
					using (XmlTextReader xmlReader = new XmlTextReader(new StringReader(userSettingsText)) { DtdProcessing = DtdProcessing.Prohibit })
					{
						try
						{
							UserSettingsReader.Read(xmlReader);
							System.Collections.IEnumerable result = UserSettingsReader.Deserialize();

							// Expects the deserialized objects to hold one settings dictionary.
							// SingleOrDefault yields null when there is none, and throws (caught
							// below) when there are several.
							loaded = result.OfType<Dictionary<string, IEnumerable<IUserSettings>>>().SingleOrDefault();
							UserSettingsReader.Clear();
						}
						catch (Exception exc)
						{
							ApplicationLog.Instance.AddException(exc);
						}
					}
				}
			}
			finally
			{
				// Runs in finally and copies whatever was loaded into UserSettings; loaded stays
				// null unless deserialization succeeded.
				if (loaded != null)
				{
					foreach (string key in loaded.Keys)
					{
						UserSettings[key] = loaded[key];
					}
				}
			}
			UserSettingsLoaded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns null when there is nothing to save and an empty string when serialization
		/// failed, so callers can tell the two cases apart.
		/// </summary>
		public string SerializeUserSettings()
		{
			if (UserSettings == null || UserSettings.Count == 0)
			{
				return null;
			}

			string xml = string.Empty;
			try
			{
				// The writer is cleared before and after use so that state from an earlier call
				// does not leak into this output.
				UserSettingsWriter.Clear();
				UserSettingsWriter.Serialize(UserSettings, SerializationType.Unknown);

				using (StringWriter swriter = new StringWriter())
				using (XmlTextWriter writer = new XmlTextWriter(swriter))
				{
					UserSettingsWriter.Write(writer);
					xml = swriter.ToString();
				}
				UserSettingsWriter.Clear();
			}
			catch (Exception exc)
			{
				ApplicationLog.Instance.AddException(exc);
				xml = string.Empty;
			}
			return xml;
		}

		/// <summary>
		/// Returns null for a null or empty id or for an unknown key.
		/// </summary>
		public IEnumerable<IUserSettings> TryGetUserSettings(string id)
		{
			IEnumerable<IUserSettings> items = null;
			if (!string.IsNullOrEmpty(id))
			{
				UserSettings.TryGetValue(id, out items);
			}
			return items;
		}

		/// <summary>
		/// Builds a client for network delivery on port 587 with SSL and explicit credentials
		/// instead of the process's default ones.
		/// </summary>
		public System.Net.Mail.SmtpClient CreateSmtpClient()
		{
			return new System.Net.Mail.SmtpClient
			{
				Port = 587,
				Host = "mail.company.example",
				EnableSsl = true,
				DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
				UseDefaultCredentials = false,
				Credentials = new System.Net.NetworkCredential("reports@company.example", "<SMTP_PASSWORD>")
			};
		}

		public bool IsUserSettingsLoaded()
		{
			return _userSettingsLoaded;
		}

		/// <summary>
		/// Subclasses can override this to supply richer report data.
		/// </summary>
		public virtual Bugs.AppInfo GetBugReportInfo()
		{
			return new Bugs.AppInfo();
		}

		protected virtual void InitializeUserSettingsReader()
		{
			// The registrations are wrapped in an initializer delegate that receives the reader,
			// rather than applied at once; activators are keyed by each type's ToString() name.
			UserSettingsReader.Initializators.Add(
				reader =>
				{
					Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
					XML.Helper.AddEnumParser<System.ComponentModel.ListSortDirection>(reader.XmlParsers);

					XML.Helper.AddDictionaryActivator<string, IEnumerable<IUserSettings>>(reader.Activators);
					XML.Helper.AddArrayActivator<IUserSettings>(reader.Activators);
					XML.Helper.AddListActivator<IUserSettings>(reader.Activators);
					XML.Helper.AddArrayActivator<string>(reader.Activators);
					XML.Helper.AddListActivator<string>(reader.Activators);

					// Only these concrete settings types get activators here; ValueUserSettings is
					// registered for string, int, long and double.
					reader.Activators.Add(typeof(VisibleColumnNamesUserSettings).ToString(), new VisibleColumnNamesUserSettings.Activator());
					reader.Activators.Add(typeof(ValueUserSettings<string>).ToString(), new ValueUserSettings<string>.Activator());
					reader.Activators.Add(typeof(ValueUserSettings<int>).ToString(), new ValueUserSettings<int>.Activator());
					reader.Activators.Add(typeof(ValueUserSettings<long>).ToString(), new ValueUserSettings<long>.Activator());
					reader.Activators.Add(typeof(ValueUserSettings<double>).ToString(), new ValueUserSettings<double>.Activator());
				});
		}

		protected virtual void InitializeUserSettingsWriter()
		{
			// Writer-side counterpart of the reader setup: basic types, IUserSettings arrays, the
			// string-keyed dictionary and ListSortDirection enums.
			Helper.AddXMLBasicTypeSerializators(_userSettingsWriter);

			XML.Helper.AddArraySerializator<IUserSettings>(_userSettingsWriter);

			// dictionary
			XML.Helper.AddDictionarySerializator<string, IEnumerable<IUserSettings>>(_userSettingsWriter);

			XML.Helper.AddEnumXmlWriter<System.ComponentModel.ListSortDirection>(_userSettingsWriter);
		}
	}

	public abstract class AppInitialization<I> : AppInitialization where I : AppInitialization<I>
	{
		public AppInitialization(Bugs.IssueReporter issueReporter)
			: base(issueReporter)
		{
		}

		public static new I Instance
		{
			// The cast throws InvalidCastException if the shared instance is some other
			// AppInitialization subtype.
			get { return (I)AppInitialization.Instance; }
			set { AppInitialization.Instance = value; }
		}
	}
}
