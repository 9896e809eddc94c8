/*
 * Takes a snapshot of machine details for bug reports at construction: OS info, processor count,
 * physical memory figures from ApplicationInfo, and a frameworks string supplied by the caller. It
 * renders them as aligned text through TextReportBuilder. ToString builds a fresh builder on each
 * call, while WriteToText lets a containing report nest this block.
 */
#region Usings

using System;

#endregion

namespace LorsaRa.Common.Bugs
{
	public class SystemInfo : IBugInfo
	{
		#region Constructors

		public SystemInfo(string installedFrameworks)
		{
			OSInfo = new OSInfo();
			ProcessorCount = Environment.ProcessorCount;
			AvailableMemory = ApplicationInfo.AvailablePhysicalMemory;
			TotalMemory = ApplicationInfo.TotalPhysicalMemory;
			InstalledFrameworks = installedFrameworks;
		}
		
		#endregion

		#region Properties

		public OSInfo OSInfo { get; private set; }

		public int ProcessorCount { get; private set; }

		public double AvailableMemory { get; private set; }

		public double TotalMemory { get; private set; }

		public string InstalledFrameworks { get; private set; }

		#endregion

		public override string ToString()
		{
			TextReportBuilder builder = new TextReportBuilder();
			WriteToText(builder);
			return builder.ToString();
		}

		/// <summary>
		/// Subclasses can override this to change or add entries. OSInfo.Name is not written; only
		/// version, culture and platform are.
		/// </summary>
		public virtual void WriteToText(TextReportBuilder builder)
		{
			builder.AddEntry("Version", OSInfo.Version);
			builder.AddEntry("Culture", OSInfo.Culture);
			builder.AddEntry("Platform", Helper.PlatformString(OSInfo.Is64Bit));

			// The count goes through the object overload, which calls ToString on it.
			builder.AddEntry("Processor count", ProcessorCount);
			builder.AddEntry("Available memory", Helper.MegaBytesString(AvailableMemory));
			builder.AddEntry("Total memory", Helper.MegaBytesString(TotalMemory));

			builder.AddEntry("Installed Frameworks", InstalledFrameworks);
		}
	}
}
