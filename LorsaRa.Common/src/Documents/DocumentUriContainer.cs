/*
 * URI container whose base URI follows its document: BaseUri is read from the document's current
 * Uri on each access and is null while no document is set.
 */
using System;

namespace LorsaRa.Common.Documents
{
    public class DocumentUriContainer : UriContainer
    {
        IDocument _document;

        public DocumentUriContainer(IDocument document, Uri uri)
            : base(uri)
        {
            Document = document;
        }
        public DocumentUriContainer()
        {
        }
        public IDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }
        public override Uri BaseUri
        {
            get { return GetDocumentUri(); }
        }

        protected virtual Uri GetDocumentUri()
        {
            return Document?.Uri;
        }
    }
}
