/*
 * Holds an immutable pair of a file path and its checksum bytes. Serialize writes both by name,
 * with the checksum as binary data. The nested activator reads the same names back and builds the
 * object in one constructor call, so it never fills an existing object.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.IO
{
    [System.Diagnostics.DebuggerDisplay("{Path}")]
    public class PathWithChecksum : ISerializable
    {
        #region Activator internal class
        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members

            public bool CanFillProperties { get { return false; } }
            public object CreateObject(IDeserializationData data)
            {
                return new PathWithChecksum(data.GetPropertyValue<string>(nameof(Path)),
                                            data.GetPropertyValue<byte[]>(nameof(Checksum)));
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }

            #endregion
        }
        #endregion
        public PathWithChecksum(string path, byte[] checksum)
        {
            Path = path;
            Checksum = checksum;
        }

        public string Path { get; }
        public byte[] Checksum { get; }

        /// <summary>
        /// Compares the two checksums byte by byte through the collection helper, since comparing
        /// arrays by reference would not compare their contents.
        /// </summary>
        public static bool ChecksumsAreEqual(byte[] first, byte[] second)
        {
            return Collections.Helper.AreEqual(first, second, (a, b) => a == b);
        }

        #region ISerializable Members

        public void Serialize(ISerializationData data)
        {
            data.Add(Path, nameof(Path));
            data.AddBinary(Checksum, nameof(Checksum));
        }

        #endregion
    }
}
