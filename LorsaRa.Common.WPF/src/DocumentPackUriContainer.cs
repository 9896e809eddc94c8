using System;
using System.IO.Packaging;
using LorsaRa.Common.Documents;

namespace LorsaRa.Common.WPF
{
    /// <summary>Define a <see cref="IDocumentUriContainer"/> based upon a <see cref="IDocument"/> and a <see cref="Uri"/> </summary>
    public class DocumentPackUriContainer : DocumentUriContainer
    {
        /// <summary>Initialize with a given document and uri.</summary>
        /// <param name="document">The document.</param>
        /// <param name="uri">The uri.</param>
        public DocumentPackUriContainer(IDocument document, Uri uri) : base(document, uri)
        {
        }

        /// <summary>Initialize which defaults.</summary>
        public DocumentPackUriContainer()
        {
        }

        /// <summary>Obtain the Uri used in the binding.  If the <see cref="Uri"/> is not null
        /// then it is used otherwise if <see cref="Document"/> is not null it's <see cref="IDocument.Uri"/> is used.</summary>
        protected override Uri GetDocumentUri()
        {
            // The base resolves the explicit Uri first, then the document's Uri, and may yield
            // null.
            var uri = base.GetDocumentUri();
            // A null Uri is returned as is, since there is nothing to wrap into package form.
            if (uri != null)
                uri = PackUriHelper.Create(uri);
            return uri;
        }
    }
}
