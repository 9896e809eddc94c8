/*
 * Collects diagnostic text lines in memory for the whole process through the static Instance, and
 * writes them to a file in the temp folder on request. Every access to the line list locks on the
 * list itself, so callers on any thread can add lines. AddException expands an exception and each
 * inner exception into several lines. For each exception it also calls a per-type handler
 * registered with AddExceptionHandler, so that extra detail can be logged for that type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common
{
	public class ApplicationLog
	{
		/// <summary>
		/// Keyed by the exception type's FullName; lookups match the exact runtime type only, not
		/// its base types.
		/// </summary>
		private Dictionary<string, Action<Exception, ApplicationLog>> _exceptionHandlers;
		private List<string> _entries;

		private ApplicationLog()
		{
			_entries = new List<string>();
			_exceptionHandlers = new Dictionary<string, Action<Exception, ApplicationLog>>();
		}

		public event EventHandler<Exception> ExceptionAdded;

		public bool HasEntries
		{
			get
			{
				lock (_entries)
				{
					return _entries.Count > 0;
				}
			}
		}

		public void AddEntry(string entry)
		{
			lock (_entries)
			{
				_entries.Add(entry);
			}
		}

		/// <summary>
		/// Truncates or pads the name so values line up. With the default of 30, "Port" becomes
		/// "Port: " padded to 32 characters before the value; a 40-character name is cut to 30
		/// characters and then gets ": ".
		/// </summary>
		public void AddEntry(string name, string value, int nameMaxLength = 30)
		{
			if (name.Length > nameMaxLength)
			{
				name = name.Substring(0, nameMaxLength);
			}
			name = (name + ": ").PadRight(nameMaxLength + 2);
			AddEntry(name + value);
		}

		public void AddEntry(string name, object value, int nameMaxLength = 30)
		{
			// value must be non-null, since ToString is called on it.
			AddEntry(name, value.ToString(), nameMaxLength);
		}

		public void AddEntries(params string[] entries)
		{
			lock (_entries)
			{
				Collections.Helper.Add(_entries, entries);
			}
		}

		public void AddException(Exception exception)
		{
			// Listeners hear of the exception once, before any lines are added, even though the
			// whole inner chain is logged below.
			OnExceptionAdded(exception);

			while (exception != null)
			{
				AddEntry("Exception :");
				AddEntry($"Time : {DateTime.Now}");
				AddEntry($"Error : {exception.ToString()}");
				AddEntry($"StackTrace : {exception.StackTrace}");

				string typeName = exception.GetType().FullName;
				Action<Exception, ApplicationLog> handler = null;
				if (_exceptionHandlers.TryGetValue(typeName, out handler))
				{
					// The handler receives the log itself and may add its own lines.
					handler(exception, this);
				}

				// Exception data

				if (!exception.Data.IsEmpty())
				{
					bool first = true;
					foreach (System.Collections.DictionaryEntry data in exception.Data)
					{
						// Pairs with a null key or value are skipped, and the header line is
						// written only if at least one pair is printed.
						if (data.Key != null && data.Value != null)
						{
							if (first)
							{
								AddEntry("Exception data:");
								first = false;
							}
							AddEntry($"Key : {data.Key} Value : {data.Value}");
						}
					}
				}

				exception = exception.InnerException;
			}
		}

		public string[] GetEntries()
		{
			lock (_entries)
			{
				return _entries.ToArray();
			}
		}

		public void ClearEntries()
		{
			lock (_entries)
			{
				_entries.Clear();
			}
		}

		public void AddExceptionHandler<T>(Action<Exception, ApplicationLog> sqlExceptionHandler)
			where T : Exception
		{
			ValidationHelper.ValidateNonNullArgument(sqlExceptionHandler, nameof(sqlExceptionHandler));
			_exceptionHandlers[typeof(T).FullName] = sqlExceptionHandler;
		}

		public void SaveToFile()
		{
			// With no entries no file is written, so an earlier file stays untouched.
			if (!HasEntries)
			{
				return;
			}

			string appName = ApplicationInfo.Instance?.Name ?? "DefaultApp";

			StringBuilder builder = new StringBuilder();
			foreach (string entry in GetEntries())
			{
				builder.AppendLine(entry);
			}
			try
			{
				// Overwrites a file named after the application with a .log extension on each
				// save; write failures are ignored.
				File.WriteAllText(Path.Combine(Path.GetTempPath(), appName + ".log"), builder.ToString());
			}
			catch { }
		}

		#region Event methods

		private void OnExceptionAdded(Exception exception)
		{
			ExceptionAdded?.Invoke(this, exception);
		}

		#endregion Event methods

		public static readonly ApplicationLog Instance = new ApplicationLog();
	}
}
