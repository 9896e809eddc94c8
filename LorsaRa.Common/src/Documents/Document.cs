/*
 * Wraps a data object of type T as a document, tracking its location, display name, read-only flag
 * and unsaved-change state, and raising PropertyChanged for each of these. While the document is
 * unchanged it listens to the data's own PropertyChanged, if T raises one. The first such event
 * sets IsChanged to true and stops listening until IsChanged is set back to false. Name is derived
 * from Uri whenever Uri changes, and can also be seeded through SetInitialName. Serialization
 * stores only the data under "Data", and the nested Activator rebuilds a document from that same
 * key.
 */
using System;
using System.ComponentModel;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Documents
{
    public class Document<T> : IDocument, ISerializable, INotifyPropertyChanged
    {
        public Document(T data)
        {
            _data = data;
            // Start listening to the data right away, so the first property change on it marks the
            // document as changed.
            RegisterDataPropertyChange(true);
        }

        /// <summary>
        /// Builds the document in one step from its deserialized "Data" value. CanFillProperties is
        /// false, so FillProperties is never needed and throws.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public virtual object CreateObject(IDeserializationData data)
            {
                return new Document<T>((T)data.GetPropertyValue("Data"));
            }

            public bool CanFillProperties
            {
                get { return false; }
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        private DocumentFactory _factory;
        private Uri _uri;
        private bool _isReadOnly;
        private bool _isChanged;
        private T _data;
        public Uri Uri
        {
            get { return _uri; }
            set
            {
                // Uri's == operator compares values, so assigning an equal Uri raises no events
                // and leaves Name as it is.
                if (_uri == value)
                    return;
                _uri = value;
                OnPropertyChanged("Uri");
                // IsNew is computed from Uri, so it must be announced whenever Uri changes.
                OnPropertyChanged("IsNew");
                // Recomputed on every Uri change, which overwrites any name given through
                // SetInitialName.
                Name = GenerateNameFromUri(Uri);
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            private set
            {
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                    return;
                _isReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        public bool IsNew { get { return Uri == null; } }

        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                if (_isChanged == value)
                    return;
                _isChanged = value;
                // Once the document is marked changed, further data changes add nothing, so the
                // handler is detached. Clearing the flag, as after a save, reattaches it so the
                // next edit is noticed again.
                if (value)
                    RegisterDataPropertyChange(false);
                else
                    RegisterDataPropertyChange(true);
                OnPropertyChanged("IsChanged");
            }
        }

        public T Data
        {
            get { return _data; }
            private set
            {
                _data = value;
                // Subscribe to the new data object so its edits mark the document as changed.
                RegisterDataPropertyChange(true);
                OnPropertyChanged("Data");
            }
        }
        object IDocument.Data
        {
            get { return Data; }
        }
        public DocumentFactory Factory
        {
            get { return _factory; }
            set { _factory = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        public void Serialize(ISerializationData data)
        {
            data.Add(_data, "Data");
        }

        public void UnRegisterDataChanges()
        {
            RegisterDataPropertyChange(false);
        }

        public void SetInitialName(string name)
        {
            Name = name;
        }

        private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsChanged = true;
        }
        /// <summary>
        /// Does nothing when the data does not implement INotifyPropertyChanged. Documents over
        /// such data are only marked changed by setting IsChanged directly.
        /// </summary>
        private void RegisterDataPropertyChange(bool register)
        {
            var pc = _data as INotifyPropertyChanged;
            if (pc == null)
                return;
            if (register)
                pc.PropertyChanged += OnDataPropertyChanged;
            else
                pc.PropertyChanged -= OnDataPropertyChanged;
        }

        private static string GenerateNameFromUri(Uri uri)
        {
            if (uri == null)
                return null;
            if (uri.IsAbsoluteUri)
            {
                if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty<string>(uri.Segments))
                    return null;
                var result = uri.Segments[uri.Segments.Length - 1];
                result = System.Uri.UnescapeDataString(result);
                var index = result.LastIndexOf('.');
                // The test is index > 0, so a segment such as ".config", whose only dot is its
                // first character, keeps its full text.
                if (index > 0)
                    result = result.Substring(0, index);
                return result;
            }
            else
                return null;
        }
    }
}
