using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Documents
{
    /// <summary>
    /// Abstracts a serializable document.
    /// </summary>
    public interface IDocument : ISerializable
    {
        /// <summary>
        /// Factory that created or serializes this document.
        /// </summary>
        DocumentFactory Factory { get; set; }
        object Data { get; }
        Uri Uri { get; set; }
        string Name { get; }
        /// <summary>
        /// True while the document has not yet been given a storage location.
        /// </summary>
        bool IsNew { get; }

        /// <summary>
        /// Gets or sets if the document has changed.
        /// </summary>
        bool IsChanged { get; set; }
        /// <summary>
        /// Whether the document may be changed.
        /// </summary>
        bool IsReadOnly { get; set; }
        /// <summary>
        /// Removes all previous registrations of changes on the document.
        /// </summary>
        void UnRegisterDataChanges();
        /// <summary>
        /// Sets the initial name for this document. It may set to new if applies.
        /// </summary>
        /// <param name="name">The name to try to give to this document.</param>
        void SetInitialName(string name);
    }
}
