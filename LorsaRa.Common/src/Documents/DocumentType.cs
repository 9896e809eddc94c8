/*
 * Describes a file type by a display name and an extension, both required to be non-empty, and
 * derives from them a file-dialog filter entry and a suffix test for URIs. Equality and hashing
 * both ignore case on the two parts, so they agree with each other.
 */
using System;

namespace LorsaRa.Common.Documents
{
    public class DocumentType : IEquatable<DocumentType>
    {
        string _name;
        string _extension;

        public DocumentType(string name, string extension)
        {
            Name = name;
            Extension = extension;
        }

        public string Name
        {
            get { return _name; }
            private set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("Name");

                _name = value;
            }
        }
        public string Extension
        {
            get { return _extension; }
            private set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("Extension");

                _extension = value;
            }
        }
        public string Filter
        {
            // For Name "Text" and Extension ".txt" this yields "Text (*.txt)|*.txt", the
            // description and pattern pair that file dialogs use.
            get { return string.Format("{0} (*{1})|*{1}", Name, Extension); }
        }
        public bool Handles(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            // The test runs against the whole URI text and ignores case, so any URI whose string
            // form ends in the extension matches.
            return uri.ToString().EndsWith(Extension, StringComparison.CurrentCultureIgnoreCase);
        }
        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            // Lower-casing here mirrors Equals, so equal types produce equal hashes.
            return Name.ToLower().GetHashCode() ^
                   Extension.ToLower().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is DocumentType) && Equals(obj as DocumentType);
        }

        public bool Equals(DocumentType other)
        {
            return other != null &&
                   Name.ToLower().Equals(other.Name.ToLower()) &&
                   Extension.ToLower().Equals(other.Extension.ToLower());
        }
    }
}
