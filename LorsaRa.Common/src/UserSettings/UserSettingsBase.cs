/*
 * Base for id-keyed user settings: it requires a non-empty id, writes it first in Serialize, and
 * nests an Activator that the settings types extend to rebuild themselves from deserialization
 * data.
 */
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.UserSettings
{
    public abstract class UserSettingsBase : IUserSettings
    {
        public UserSettingsBase(string id)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(id, nameof(id));
            _id = id;
        }

        public string Id => _id;

        public virtual void Serialize(ISerializationData data)
        {
            data.AddReferenceType(_id, nameof(Id));
        }

        readonly string _id;



        /// <summary>
        /// Only the id is compared, ordinally; two different settings types with the same id are
        /// equal.
        /// </summary>
        public bool Equals(IId<string> other)
        {
            return (other is UserSettingsBase) && (this.Id.Equals(other.Id));
        }







        public abstract class Activator : IObjectActivator
        {
            public abstract object CreateObject(IDeserializationData data);

            public virtual bool CanFillProperties => true;

            public virtual void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }
}
