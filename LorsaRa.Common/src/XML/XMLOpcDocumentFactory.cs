/*
 * Opens and saves documents stored as an OPC package via System.IO.Packaging, with the base
 * DocumentFactory's database in the /Document.db part and external binary data in a BinaryData
 * part. Opening loads the BinaryData part into Reader.BinaryData, lets the base class read
 * /Document.db, then clears Reader.BinaryData again. Saving keeps the package in _package for the
 * whole of DoSave, so the OnSaveEnd(IWriter, ...) override can copy Writer.BinaryDataStream into
 * it before the finally block flushes and closes the package.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Packaging;
using LorsaRa.Common.Documents;
using LorsaRa.Common.IO;

namespace LorsaRa.Common.XML
{
    /// <summary>
    /// Opc document factory. Document database is stored in specified part of container file.
    /// </summary>
    public class XMLOpcDocumentFactory : DocumentFactory
    {
        #region Public Constants

        public const string DocumentDatabasePartName = "/Document.db";
        public const string BinaryDataPartName = "BinaryData";
        public const string ThumbnailPartName = "/Thumbnail.bmp";

        #endregion Public Constants

        #region Private Fields

        /// <summary>
        /// Set only inside DoSave, between OpenPackageWrite and the finally block, and null at all
        /// other times.
        /// </summary>
        private Package _package;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Used for the /Document.db part only; the BinaryData part is always added with SuperFast.
        /// </summary>
        public CompressionOption Compression = CompressionOption.SuperFast;

        #endregion Public Properties

        #region initialization

        public XMLOpcDocumentFactory(Func<IDocument> createMethod, DocumentType baseType, IList<DocumentType> importTypes = null, IList<DocumentType> exportTypes = null)
            : base(createMethod, baseType, importTypes, exportTypes)
        {
        }

        #endregion initialization

        #region Implementation of DocumentFactory
        protected override IDocument DoOpen(Stream stream, ref bool readOnly)
        {
            // The package is disposed on return, so the document must be fully read inside this
            // block.
            using (var package = Package.Open(stream))
            {
                // An override can return false to abort; DoOpen then returns null and no document
                // is read.
                if (!OnOpenStart(package))
                    return null;

                var document = OpenDocument(package, ref readOnly);
                OnOpenEnd(package, document);
                return document;
            }
        }

        protected override void DoSave(IDocument document, Stream fileStream)
        {
            _package = OpenPackageWrite(fileStream, FileMode.Create);
            try
            {
                OnSaveStart(_package, document);
                SaveDocument(_package, document);
                OnSaveEnd(_package, document);
            }
            finally
            {
                if(_package != null)
                {
                    // Flush comes before Close so the parts written during the save reach
                    // fileStream; resetting _package keeps OnSaveEnd(IWriter, ...) from acting
                    // outside a save.
                    _package.Flush();
                    _package.Close();
                    _package = null;
                }
            }
        }
        #endregion Implementation of DocumentFactory

        #region Protected Methods

        protected static Package OpenPackageWrite(Stream fileStream, FileMode mode)
        {
            return Package.Open(fileStream, FileMode.Create, FileAccess.ReadWrite);
        }

        protected virtual bool OnOpenStart(Package package)
        {
            Stream binaryDataStream = null;
            try
            {
                // Any exception here, such as the part being absent, means no binary data, and
                // opening goes on.
                binaryDataStream = LorsaRa.Common.IO.Helper.GetPart(package, BinaryDataPartName);
            }
            catch
            {
                return true;
            }

            using (binaryDataStream)
            {
                // Loaded before OpenDocument runs and cleared again in OnOpenEnd.
                Reader.BinaryData = Helper.ReadBinaryDataValues(binaryDataStream);
            }
            return true;
        }

        protected virtual void OnOpenEnd(Package package, IDocument document)
        {
            // Cleared so the data loaded for this package is not kept after it.
            Reader.BinaryData = null;
        }

        protected virtual void OnSaveStart(Package package, IDocument document)
        {
        }

        protected virtual void OnSaveEnd(Package package, IDocument document)
        {
        }

        protected override void OnSaveEnd(IWriter writer, IDocument document)
        {
            base.OnSaveEnd(writer, document);

            // Acts only while DoSave holds a package and the writer has an external binary stream.
            if (_package != null && Writer.BinaryDataStream != null)
            {
                Writer.BinaryDataStream.Flush();
                // Rewound after flushing so AddPart copies the stream from its start.
                Writer.BinaryDataStream.Seek(0L, SeekOrigin.Begin);

                LorsaRa.Common.IO.Helper.AddPart(_package, BinaryDataPartName, "text/plain", Writer.BinaryDataStream, CompressionOption.SuperFast);
                // Emptied so the next save does not carry this document's blocks.
                Writer.ClearBinaryDataStreamContent();
            }
        }
        #endregion Protected Methods

        #region Private Methods

        private IDocument OpenDocument(Package package, ref bool readOnly)
        {
            // Reads the database part and leaves the parsing to the base factory.
            using (var stream = package.GetPart(new Uri(DocumentDatabasePartName, UriKind.Relative)).GetStream())
            {
                return base.DoOpen(stream, ref readOnly);
            }
        }

        private void SaveDocument(Package package, IDocument document)
        {
            using (var stream = package.CreatePart(new Uri(DocumentDatabasePartName, UriKind.Relative), "application/octet-stream", Compression).GetStream())
            {
                base.DoSave(document, stream);
            }
        }

        #endregion Private Methods
    }
}
