/*
 * Captures operating system facts from the runtime at construction: a Windows release name, the
 * full version string, the 64-bit flag and the installed UI culture name.
 */
#region Usings

using System;
using System.Globalization;

#endregion

namespace LorsaRa.Common.Bugs
{
	public class OSInfo
	{
		public OSInfo()
		{
			OperatingSystem operatingSystem = Environment.OSVersion;

			Name = GetOSName(operatingSystem.Version);
			// OperatingSystem.ToString gives platform and version text together, not just the
			// number.
			Version = operatingSystem.ToString();
			Is64Bit = Environment.Is64BitOperatingSystem;
			Culture = CultureInfo.InstalledUICulture.Name;
		}

		public string Name { get; private set; }

		public string Version { get; private set; }

		public string Culture { get; private set; }
		
		public bool Is64Bit { get; private set; }

		/// <summary>
		/// Maps major.minor to a release name: 6.1 gives "Windows 7", and major 10 with any minor
		/// gives "Windows 10". Any pair not listed, such as 6.4 or major 4, yields an empty string.
		/// </summary>
		private static string GetOSName(Version version)
		{
			string result = string.Empty;
			if (version.Major == 10)
				result = "Windows 10";
			else if (version.Major == 6)
			{
				if (version.Minor == 3)
					result = "Windows 8.1";
				else if (version.Minor == 2)
					result = "Windows 8";
				else if (version.Minor == 1)
					result = "Windows 7";
				else if (version.Minor == 0)
					result = "Windows Vista";
			}
			else if (version.Major == 5)
			{
				if (version.Minor == 2)
					result = "Windows XP Profesional x64";
				else if (version.Minor == 1)
					result = "Windows XP";
				else if (version.Minor == 0)
					result = "Windows NT";
			}

			return result;
		}
	}
}
