/*
 * Records when an item was last updated, as a UTC time with change notification, serialization,
 * cloning and an Activator for deserialization. Update stamps the current UTC time, and the object
 * overload casts its argument to T first. ItemUpdateInfoWithAuthor adds an Author subject that is
 * compared by reference, serialized as a reference and restored after the base time.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Events;
    using LorsaRa.Common.XML;
    using System;

    public class ItemUpdateInfo<T> : NotifyPropertyChange, IItemUpdateInfo, ISerializable
    {
        /// <summary>
        /// Starts at construction time in UTC; the setter keeps it in UTC.
        /// </summary>
        private DateTime _time = DateTime.UtcNow;

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                // Local and Unspecified values are converted with ToUniversalTime, which treats
                // Unspecified as local time. For example, 12:00 Local at UTC+2 is stored as 10:00
                // Utc.
                if (value.Kind != DateTimeKind.Utc)
                {
                    value = value.ToUniversalTime();
                }

                // The comparison runs after conversion, so the same instant given as a local time
                // raises no change.
                if (_time == value)
                {
                    return;
                }

                var oldValue = _time;
                _time = value;
                this.OnPropertyChanged(nameof(Time), value, oldValue);
            }
        }

        /// <summary>
        /// Updates the given item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Update(T item)
        {
            this.DoUpdate(item);
        }

        public void Update(object item)
        {
            // Casts to T, so an argument of another type fails here with an InvalidCastException.
            this.Update((T)item);
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.AddValueType(this._time, "Time");
        }

        protected void DoUpdate(T item)
        {
            // Goes through the setter, so a Time change notification is raised.
            this.Time = DateTime.UtcNow;
        }

        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as ItemUpdateInfo<T>;
            // Rebuilding from Ticks states the Utc kind explicitly, because the field is written directly
            // and the Utc conversion in the setter is skipped.
            clone._time = new DateTime(_time.Ticks, DateTimeKind.Utc);

            return clone;
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get
                {
                    return true;
                }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
                return new ItemUpdateInfo<T>();
            }

            public virtual void FillProperties(IDeserializationData data, object item)
            {
                (item as ItemUpdateInfo<T>).Time = (DateTime)data.GetPropertyValue("Time");
            }
        }
    }

    public class ItemUpdateInfoWithAuthor<T> : ItemUpdateInfo<T>
    {
        private Subject _author;
     
        public Subject Author
        {
            get
            {
                return _author;
            }
            set
            {
                // Compared by reference, so assigning a different Subject instance always raises a
                // change.
                if (object.ReferenceEquals(_author, value))
                {
                    return;
                }

                var oldValue = _author;
                _author = value;
                this.OnPropertyChanged(nameof(Author), value, oldValue);
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(_author, "Author");
        }

        public new class Activator : ItemUpdateInfo<T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new ItemUpdateInfoWithAuthor<T>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                (item as ItemUpdateInfoWithAuthor<T>).Author = (Subject)data.GetPropertyValue("Author");
            }
        }
    }
}
