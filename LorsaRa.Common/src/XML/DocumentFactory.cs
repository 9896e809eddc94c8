/*
 * Opens and saves documents as XML through one Reader and one Writer kept for the factory's
 * lifetime. Opening loads the whole stream into the reader, then deserializes it between the
 * OnOpenStart and OnOpenEnd hooks. Saving serializes the document into the writer between
 * OnSaveStart and OnSaveEnd and writes it out. Because every call reuses the same reader and
 * writer, their state is cleared in finally blocks.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.XML
{
    public class DocumentFactory : Common.Documents.FileDocumentFactory
    {
        private IReader _reader;
        private IWriter _writer;

        public DocumentFactory(Func<Common.Documents.IDocument> createMethod, LorsaRa.Common.Documents.DocumentType baseType, IList<Common.Documents.DocumentType> importTypes, IList<Common.Documents.DocumentType> exportTypes) : base(createMethod, baseType, importTypes, exportTypes)
        {
            _reader = new Reader();
            _writer = new Writer();
        }

        public IReader Reader
        {
            get { return _reader; }
        }

        public IWriter Writer
        {
            get { return _writer; }
        }

        protected override Common.Documents.IDocument DoOpen(Stream stream, ref bool readOnly)
        {
            Common.Documents.IDocument document = default(Common.Documents.IDocument);

            using ( XmlTextReader xmlReader = new XmlTextReader(stream))
            {
                // A null resolver keeps the XML reader from fetching external resources such as
                // DTDs.
                xmlReader.XmlResolver = null;
                this.Reader.Read(xmlReader);
            }

            try
            {
                OnOpenStart(this.Reader);

                // The first IDocument among the deserialized objects is returned; if there is
                // none, the result is null.
                document = this.Reader.Deserialize().OfType<Common.Documents.IDocument>().FirstOrDefault();

                OnOpenEnd(this.Reader, document);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                this.Reader.Clear();
            }

            return document;
        }

        protected override void DoSave(Common.Documents.IDocument document, Stream fileStream)
        {

            try
            {
                OnSaveStart(this.Writer, document);

                // The document is serialized into the writer's state first, and only then is that
                // state written out as UTF-16 XML.
                this.Writer.Serialize(document, SerializationType.Unknown);

                using (XmlTextWriter xmlWriter = new XmlTextWriter(fileStream, Encoding.Unicode))
                {
                    this.Writer.Write(xmlWriter);
                }

                OnSaveEnd(this.Writer, document);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Cleared even after a failure so leftover entries and binary data do not carry
                // into the next save.
                this.Writer.Clear();
                this.Writer.ClearBinaryDataStreamContent();
            }

        }


        protected virtual void OnOpenStart(IReader reader)
        {
        }
        protected virtual void OnOpenEnd(IReader reader, Common.Documents.IDocument document)
        {

        }

        protected virtual void OnSaveStart(IWriter writer, Common.Documents.IDocument document)
        {
        }
        protected virtual void OnSaveEnd(IWriter writer, Common.Documents.IDocument document)
        {
        }

    }
}
