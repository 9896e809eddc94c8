using System;

namespace LorsaRa.Common.WelcomePage
{
    using System;

    using LorsaRa.Common.Events;
    using LorsaRa.Common.XML;

    /// <summary>
    /// Welcome page message of new feature or update release.
    /// </summary>
    public class Message : NotifyPropertyChangeSimple, ISerializable, IComparable<Message>
    {
        #region Fields
        private bool _isRecent;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        public Message(string header, string content, DateTime date, Uri uri)
        {
            ValidationHelper.ValidateNonNullArgument(header, "header");
            ValidationHelper.ValidateNonNullArgument(content, "content");

            Header = header;
            Content = content;
            Date = date;
            Uri = uri;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the header of message.
        /// </summary>
        public string Header { get; private set; }

        /// <summary>
        /// Gets the release date of message.
        /// </summary>
        public DateTime Date { get; private set; }

        /// <summary>
        /// Gets the detailed content of message.
        /// </summary>
        public string Content { get; private set; }

        /// <summary>
        /// Gets the uniform reference locator for opening message detailed content.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the message is recent or old.
        /// </summary>
        public bool IsRecent
        {
            get { return _isRecent; }
            // Raises change notification only when the value actually changes.
            private set { SetValue("IsRecent", _isRecent != value, value, ref _isRecent); }
        }
        #endregion Public Properties

        /// <summary>
        /// Updates the <see cref="IsRecent"/> property according to specified date time value and message's date time value.
        /// </summary>
        public void UpdateIsRecent(DateTime dateTime)
        {
            // Recent means the message date is later than the given date; an equal date is not
            // recent.
            IsRecent = dateTime < Date;
        }

        #region ISerializable Members

        /// <inheritdoc/>
        public void Serialize(ISerializationData data)
        {
            // Property names here must match those read in Activator.CreateObject.
            data.AddReferenceType(Header, "Header");
            data.AddValueType(Date, "Date");
            data.AddReferenceType(Content, "Content");
            data.AddReferenceType(Uri, "Uri");
        }

        #endregion ISerializable Members

        #region Activator
        /// <summary>
        /// Message instantiating class for serialization.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members

            /// <inheritdoc/>
            public bool CanFillProperties
            {
                // Objects are created complete from the stored data, so FillProperties is never
                // expected to be called.
                get { return false; }
            }

            /// <inheritdoc/>
            public object CreateObject(IDeserializationData data)
            {
                // A missing Header or Content becomes null, which makes the constructor's
                // validation throw, so such a stored message cannot be loaded.
                var header = data.GetPropertyValue<string>("Header", null);
                var date = data.GetPropertyValue<DateTime>("Date");
                var content = data.GetPropertyValue<string>("Content", null);
                var uri = data.GetPropertyValue<Uri>("Uri", null);
                return new Message(header, content, date, uri);
            }

            /// <inheritdoc/>
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
            #endregion IObjectActivator Members
        }
        #endregion Activator

        #region IComparable<Message> Members

        /// <summary>
        /// Compares the date of instance with date of other message.
        /// </summary>
        public int CompareTo(Message other)
        {
            // Arguments are reversed so sorting puts the newest message first; throws if other is
            // null.
            return other.Date.CompareTo(this.Date);
        }

        #endregion
    }
}
