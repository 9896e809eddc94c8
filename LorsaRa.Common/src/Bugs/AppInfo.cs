/*
 * Takes a snapshot of the running application's name, version, process bitness and physical memory
 * use when constructed, and renders it as labelled entries for a bug report. ToString creates a
 * new TextReportBuilder and hands it to WriteToText, so a subclass that overrides WriteToText
 * changes both outputs.
 */
using System;

namespace LorsaRa.Common.Bugs
{
    public class AppInfo : IBugInfo
    {
        public AppInfo()
        {
            // Name and Version stay null when ApplicationInfo.Instance is null, because of the
            // null-conditional access.
            Name = ApplicationInfo.Instance?.Name;
            Version = ApplicationInfo.Instance?.Version;
            // MegaBytesString later divides this by 1024*1024 for display.
            UsedMemory = ApplicationInfo.ProcessUsedPhysicalMemory;
            Is64Bit = Environment.Is64BitProcess;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
        public bool Is64Bit { get; private set; }
        public double UsedMemory { get; private set; }

        #region Text

        public override string ToString()
        {
            TextReportBuilder builder = new TextReportBuilder();
            WriteToText(builder);

            return builder.ToString();
        }

        public virtual void WriteToText(TextReportBuilder builder)
        {
            builder.AddEntry("Name", Name);
            builder.AddEntry("Version", Version);
            builder.AddEntry("Platform", Helper.PlatformString(Is64Bit));
            builder.AddEntry("UsedMemory", Helper.MegaBytesString(UsedMemory));
        }
        #endregion
    }
}
