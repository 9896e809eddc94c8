/*
 * An XML data source held entirely in memory as gzip-compressed bytes. Reading decompresses the
 * Data array through a GZipStream into an XmlTextReader. Writing serializes through the writer
 * into UTF-16 XML, compresses it and keeps the result in a separate buffer. Flush closes the
 * source and returns that buffer. Closing clears Data, so the source reports itself unavailable
 * until new data is assigned.
 */
using System;
using System.Collections.Generic;
using System.Text;

using LorsaRa.Common;
using LorsaRa.Common.Documents;
using LorsaRa.Common.XML;

using IWriter = LorsaRa.Common.XML.IWriter;



namespace LorsaRa.Data
{
    using System.IO;
    using System.IO.Compression;
    using System.Xml;
    using static LorsaRa.Common.IO.Helper;
    using static Common.XML.Helper;


    public class CompressedXmlBuffer : XMLDataSourceBase
    {
        private byte[] _data;
        private byte[] _buffer;


        public CompressedXmlBuffer(byte[] data = null) : base(false)
        {
            _data = data;
        }


        public byte[] Data
        {
            get { return _data; }
            set
            {
                SetValue(nameof(Data), valueChanged: (this._data != value),
                    newValue: value, oldValue: ref this._data, registerSubChangeNotifications: true);
            }
        }
        
        
        /// <summary>
        /// Returns only what the last WriteXml produced, or null if nothing has been written; Data
        /// is cleared by Close either way.
        /// </summary>
        public byte[] Flush()
        {
            Close();
            return _buffer;
        }

        protected override bool CanRead()
        {
            // A null array gives a null length, and null compares as false, so null and empty data
            // both count as unreadable.
            return _data?.Length > 0;
        }

        public override void Close()
        {
            base.Close();

            _data = null;
        }

        protected override bool GetIsAvailable()
        {
            return _data?.Length > 0;
        }

        protected override XmlTextReader PrepareReader(out Stream stream)
        {
            var binData = this.Data;
            // The GZipStream is created with leaveOpen false, so disposing the returned stream
            // also disposes the memory stream beneath it.
            stream =  new System.IO.Compression.GZipStream(new MemoryStream(binData), CompressionMode.Decompress, false);
            return new XmlTextReader(stream);
        }

        protected override void WriteXml(IWriter writer)
        {
            using (MemoryStream ms = new MemoryStream())
            using (var xmlTextWriter = new XmlTextWriter(ms, Encoding.Unicode))
            {
                writer.Write(xmlTextWriter);
                xmlTextWriter.Flush();

                using (MemoryStream zipMs = new MemoryStream())
                {
                    // The GZipStream has to be disposed, at the end of this block, before zipMs is
                    // read, because disposal writes the final compressed block.
                    using (GZipStream gzip = new GZipStream(zipMs, CompressionMode.Compress, leaveOpen: false))
                    {
                        // Rewinds the XML stream, which writing left at its end, so that CopyTo
                        // reads it from the start.
                        ms.Position = 0;
                        ms.CopyTo(gzip);
                    }
                    // ToArray copies only the written data, without the unused tail of the
                    // internal array.
                    _buffer = zipMs.ToArray();
                }
            }
        }

    }

}
