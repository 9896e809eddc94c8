// Stand-in for the vendor's download folder that CalreLor's UpdateUrl setting points at (served by StandInServer under
// /cad-live/): the translations (Translations/calrelor_translation_<culture>.xml), the list of released versions that
// the update check reads (CalreLorVersions.db, written here through LorsaRa's own writer) and a placeholder for the
// installer (CalreLorSetup.exe; the installer is not rebuilt). Each is served with the date it was published as its
// Last-Modified, which the program compares with its own copy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Data;

namespace WebServices
{
    static class UpdateFiles
    {
        public const string Folder = "cad-live/";

        /// <summary>
        /// The file names with their content and publication date.
        /// </summary>
        public static Dictionary<string, KeyValuePair<byte[], DateTime>> Create()
        {
            var files = new Dictionary<string, KeyValuePair<byte[], DateTime>>(StringComparer.OrdinalIgnoreCase);
            var assembly = typeof(UpdateFiles).Assembly;
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("calrelor_translation_", StringComparison.Ordinal)))
                using (var stream = assembly.GetManifestResourceStream(name))
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    var bytes = memory.ToArray();
                    var date = (string)XDocument.Load(new MemoryStream(bytes)).Root.Attribute("exportdatetime");
                    files[name] = new KeyValuePair<byte[], DateTime>(bytes, DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
                }

            var versions = new[]
            {
                new ApplicationVersion(new Version(1, 0, 0, 0), new IMultiCulture<string>[]
                {
                    new InvariantValue<string>("First release.")
                }, new DateTime(2026, 11, 2, 0, 0, 0, DateTimeKind.Utc)),
                new ApplicationVersion(new Version(1, 1, 0, 0), new IMultiCulture<string>[]
                {
                    new InvariantValue<string>("Sample version offered by the web services stand-in, to try the update check."),
                    new InvariantValue<string>("Its installer (CalreLorSetup.exe) is a placeholder and installs nothing.")
                }, new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc)),
            };
            var published = versions.Max(v => v.DateOfPublication);

            var path = Path.Combine(Path.GetTempPath(), "CalreLorVersions-" + Guid.NewGuid().ToString("N") + ".db");
            using (var source = new CompressedXmlDataSource(CompressedXmlDataSource.WriteFormat.Package, path))
            {
                LorsaRa.Common.Helper.AddXMLBasicTypeSerializators(source.Writer);
                source.RemoveAll();
                foreach (var version in versions)
                    source.Store(version);
            }
            files["CalreLorVersions.db"] = new KeyValuePair<byte[], DateTime>(File.ReadAllBytes(path), published);
            File.Delete(path);

            files["CalreLorSetup.exe"] = new KeyValuePair<byte[], DateTime>(Encoding.ASCII.GetBytes("Placeholder for the CalreLor 1.1.0 installer, which the stand-in does not have.\r\n"), published);
            return files;
        }
    }
}
