/*
 * Describes the running application on top of AssemblyInfo, built from the entry assembly or, when
 * there is none, the calling assembly. Init creates the single shared instance and keeps the
 * activation arguments. The system figures (OS and CLR version, processor count, most memory
 * values) are plain settable statics that hold their defaults until other code assigns them.
 * ToString gathers all of this, along with the loaded assemblies and cultures, into a
 * tab-separated diagnostic report.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Text;

namespace LorsaRa.Common
{
	public class ApplicationInfo : AssemblyInfo
	{
		private static ApplicationInfo _instance;

		private string[] _activationArgs = null;

		protected ApplicationInfo()
			: base(GetAssembly())
		{
		}

		public static ApplicationInfo Instance
		{
			get
			{
				return _instance;
			}

			// Subclasses may replace the instance, but not with null.
			protected set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Instance");
				}

				_instance = value;
			}
		}

		/// <summary>
		/// Replaces any earlier instance each time it is called.
		/// </summary>
		public static void Init(string[] activationArgs)
		{
			_instance = new ApplicationInfo();
			_instance._activationArgs = activationArgs;
		}

		public static IList<Assembly> Assemblies
		{
			get
			{
				// Takes a fresh snapshot on every read and sorts it by each assembly's display
				// string, so report output has a stable order.
				List<Assembly> assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				assemblies.Sort((item1, item2) =>
				{
					return item1.ToString().CompareTo(item2.ToString());
				});
				return assemblies;
			}
		}

		public static System.Globalization.CultureInfo UICulture => System.Globalization.CultureInfo.CurrentUICulture;

		public static System.Globalization.CultureInfo Culture => System.Globalization.CultureInfo.CurrentCulture;

		public static System.Globalization.CultureInfo OSCulture => System.Globalization.CultureInfo.InstalledUICulture;

		/// <summary>
		/// True before Init has run, or when the assembly yields no name.
		/// </summary>
		public static bool IsUnitTest => Instance == null || Instance.Name == null;

		public static string OSVersion { get; set; }

		public static string CLRVersion { get; set; }

		public static int ProcessorCount { get; set; }

		/// <summary>
		/// Read live from Environment.WorkingSet on each access, unlike the settable memory values
		/// below.
		/// </summary>
		public static ulong ProcessUsedPhysicalMemory => (ulong)Environment.WorkingSet;

		public static ulong AvailablePhysicalMemory { get; set; }

		public static ulong TotalPhysicalMemory { get; set; }

		public static ulong AvailableVirtualMemory { get; set; }

		public static ulong TotalVirtualMemory { get; set; }

		/// <summary>
		/// Reads the shared instance's arguments, whichever object it is called on.
		/// </summary>
		public string[] ActivationArgs => _instance._activationArgs;

		public static Assembly GetAssembly()
		{
			Assembly result = Assembly.GetEntryAssembly();
			if (result == null)
			{
				// GetEntryAssembly returns null in some hosts, such as unmanaged or test-runner
				// hosts, so the calling assembly is the fallback.
				result = Assembly.GetCallingAssembly();
			}
			return result;
		}

		public override string ToString()
		{
			return ToString(false);
		}

		/// <summary>
		/// When addStackTrace is true, the current call stack from Environment.StackTrace is
		/// appended at the end.
		/// </summary>
		public string ToString(bool addStackTrace)
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(base.ToString());

			builder.AppendLine("Assemblies:");
			foreach (Assembly assembly in Assemblies)
			{
				builder.AppendFormat("\t{0}\n", assembly);
			}
			builder.AppendLine();

			builder.AppendFormat("UICulture:\t{0}\n", UICulture);
			builder.AppendFormat("Culture:\t{0}\n", Culture);
			builder.AppendFormat("OSCulture:\t{0}\n", OSCulture);
			builder.AppendLine();

			builder.AppendFormat("CLRVersion:\t{0}\n", CLRVersion);
			builder.AppendFormat("OSVersion:\t{0}\n", OSVersion);
			builder.AppendLine();

			builder.AppendFormat("ProcessorCount:\t{0}\n", ProcessorCount);
			builder.AppendFormat("ProcessUsedPhysicalMemory:\t{0}\n", ProcessUsedPhysicalMemory);
			builder.AppendFormat("AvailablePhysicalMemory:\t{0}\n", AvailablePhysicalMemory);
			builder.AppendFormat("TotalPhysicalMemory:\t{0}\n", TotalPhysicalMemory);
			builder.AppendFormat("AvailableVirtualMemory:\t{0}\n", AvailableVirtualMemory);
			builder.AppendFormat("TotalVirtualMemory:\t{0}\n", TotalVirtualMemory);
			builder.AppendFormat("ProcessUsedPhysicalMemory:\t{0}\n", ProcessUsedPhysicalMemory);
			if (addStackTrace)
			{
				builder.AppendLine();
				builder.AppendFormat("StackTrace:\n{0}", Environment.StackTrace);
			}

			return builder.ToString();
		}
	}
}
