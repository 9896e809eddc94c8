/*
 * Stores XML data in a file, either as a System.IO.Packaging package with an XML part and a
 * binary-data part, or as a single gzip stream. Reading first opens the file as a package, hands
 * the optional binary part to Reader and then parses the XML part. If any of that fails, it reads
 * the whole file again as gzip-compressed XML. Writing goes to a temporary file named after
 * FileName plus ".tmp". That file is handed to FileDocumentFactory.ReplaceFile with a ".tmp.bak"
 * backup name only after it has been written completely. The WriteFormat chosen at construction
 * decides the container and the compression.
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
    using System.IO.Packaging;
    using System.Xml;
    using static LorsaRa.Common.IO.Helper;
    using static Common.XML.Helper;


    public class CompressedXmlDataSource : XMLDataSource
    {
        /// <summary>
        /// Several names alias one value: Compressed, Rezip and BinaryLimited equal Package, and
        /// NoCompression and PlainText equal Uncompressed. The enum therefore has only four
        /// distinct values.
        /// </summary>
        public enum WriteFormat
        {
            /// <summary>
            /// Read Only
            /// </summary>
            None,

            /// <summary>
            /// Zip-File
            /// </summary>
            ZipFile,

            /// <summary>
            /// Package
            /// </summary>
            Package,
            Compressed = Package,
            Rezip = Package,
            BinaryLimited = Package,

            /// <summary>
            /// Package whose parts are stored without compression
            /// </summary>
            Uncompressed,
            NoCompression = Uncompressed,
            PlainText = Uncompressed,
        }

        public const string XmlContentPath = "/XmlContent";
        public const string BinaryDataPath = "/BinaryData";

        private WriteFormat _writeFormat;

        /// <summary>
        /// Only WriteFormat.None passes true as the base constructor's flag; every other format
        /// passes false.
        /// </summary>
        public CompressedXmlDataSource(WriteFormat writeFormat = WriteFormat.Package,
            string fileName = null) : base(writeFormat == WriteFormat.None, fileName)
        {
            this._writeFormat = writeFormat;
        }

        protected override bool GetIsAvailable()
        {
            // A writable source counts as available even when the file does not exist yet.
            return IsAvailableForWriting || File.Exists(FileName);
        }


        protected override void DoRead()
        {
            try
            {
                using (FileStream fileStream = File.OpenRead(FileName))
                using (Package package = Package.Open(fileStream))
                {
                    Stream binaryStream = null;
                    // GetPart throws when the package has no binary part; the exception is
                    // swallowed, and the file is then read without binary data.
                    try
                    {
                        binaryStream = package.GetPart(new Uri(BinaryDataPath, UriKind.Relative)).GetStream();
                    }
                    catch
                    { }

                    if (binaryStream != null)
                    {
                        // The binary data is handed to Reader before the XML part is read.
                        Reader.BinaryData = binaryStream.ReadBinaryDataValues();
                        binaryStream.Dispose();
                    }

                    using (var xmlDataStream = package.GetPart(new Uri(XmlContentPath, UriKind.Relative)).GetStream())
                        Reader.Read(new XmlTextReader(xmlDataStream));

                }
            }
            catch
            {
#pragma warning disable CS0618
                // Any failure above, including a file that is not a package at all, ends up here,
                // and the file is read as a single gzip stream, which is what the ZipFile write
                // format produces.
                using (var gzip = new GZipStream(File.OpenRead(FileName), CompressionMode.Decompress, false))
#pragma warning restore
                    Reader.Read(new XmlTextReader(gzip));
            }
        }

        protected override XmlTextReader PrepareReader(out Stream stream)
        {
            // DoRead opens its own streams, so this override of the reader hook only throws.
            throw new NotImplementedException("This method should not be used.");
        }

        protected override void WriteXml(IWriter writer)
        {
            string tempFile = FileName + ".tmp";
            bool valid = false;
            // Maximum compression applies to every package format except Uncompressed; the ZipFile
            // branch below does not use this value.
            var compression = _writeFormat == WriteFormat.Uncompressed ? CompressionOption.NotCompressed : CompressionOption.Maximum;
            if (this._writeFormat != WriteFormat.ZipFile)
            {
                try
                {
                    using (var package = Package.Open(tempFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        var dataPart = package.CreatePart(new Uri(XmlContentPath, UriKind.Relative), 
                            "text/xml", compression);

                        var binDataPart = package.CreatePart(new Uri(BinaryDataPath, UriKind.Relative), 
                            "application/octet-stream", compression);
                        
                        // The binary part's stream is attached to the writer for the duration of
                        // Write, then closed and detached afterwards.
                        writer.BinaryDataStream = binDataPart.GetStream();
                        using (Stream stream = dataPart.GetStream())
                        {
                            var xmlTextWriter = new XmlTextWriter(stream, Encoding.Unicode);
                            writer.Write(xmlTextWriter);
                            xmlTextWriter.Flush();
                        }
                        writer.BinaryDataStream.Close();
                        writer.BinaryDataStream = null; 
                    }

                    valid = true;
                }
                catch 
                {
                    // A failed package write removes the partial temporary file and rethrows, so
                    // ReplaceFile is never reached.
                    File.Delete(tempFile);
                    throw;
                }

            }
            else
            {
                // ZipFile writes plain gzip rather than a package: the XML is built in memory as
                // UTF-16 and then compressed into the temporary file.
                using (MemoryStream ms = new MemoryStream())
                using (var xmlTextWriter = new XmlTextWriter(ms, Encoding.Unicode))
                {
                    writer.Write(xmlTextWriter);
                    xmlTextWriter.Flush();
                    // File.Create truncates an existing file, so no leftover bytes from an older,
                    // longer temporary file remain after the data.
                    using (GZipStream gzip = new GZipStream(File.Create(tempFile), CompressionMode.Compress, leaveOpen:false))
                    {
                        ms.Position = 0;
                        ms.CopyTo(gzip);
                    }
                    valid = true;
                }
            }


            if (valid)
            {
                // For a FileName of "data.xml", the temporary file is "data.xml.tmp" and the
                // backup name is "data.xml.tmp.bak".
                string oldFile = tempFile + ".bak";
                FileDocumentFactory.ReplaceFile(FileName, tempFile, oldFile);

                // A failure to delete the temporary file is logged to ApplicationLog and not
                // rethrown, so the write still completes.
                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    (ApplicationLog.Instance).AddException(ex);
                }

                try
                {
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    (ApplicationLog.Instance).AddException(ex);
                }
            }
            
            
        }

    }

}
