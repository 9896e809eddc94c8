/*
 * Models a material as a DynamicProperties object with a Guid id, multi-culture name and
 * description, and a notify-change list of group contexts. Equality and hashing use only the Id,
 * so two instances with the same Id are equal whatever their other values. Changes to the group
 * list raise notifications under "Groups". Serialize and the nested Activator together support XML
 * round trips: the Activator builds a default Material and then overwrites its fields from the
 * data. DoClone copies the name and description and gives the clone its own group list holding the
 * same contexts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorsaRa.Physics.Materials
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Containments;
    using LorsaRa.Common.Contexts;
    using LorsaRa.Common.Qualities;
    using LorsaRa.Common.XML;
    
    public class Material : DynamicProperties, IMaterial
    {
        #region Fields

        private Guid _id;
        private IMultiCulture<String> _name;
        private IMultiCulture<String> _description;
        private NotifyChangeList<IContext<Guid>> _groups;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Each default-built material gets a fresh Guid and the name "Material".
        /// </summary>
        public Material()
            : this(Guid.NewGuid(), new MultiCulture<String>("Material"))
        { }

        public Material(Guid id, IMultiCulture<String> name, IMultiCulture<String> description = null)
        {
            // Id is set through its setter, so ValidateId runs for the constructor argument too.
            Id = id;
            Name = name;
            // A null description is allowed and kept; the INameDescription view below returns null
            // for it.
            Description = description;
            _groups = new NotifyChangeList<IContext<Guid>>();
            // The list must exist before this subscription; group changes are then forwarded with
            // the "Groups" prefix.
            RegisterSubChange(true, _groups, "Groups");
        }

        public Material(MultiCultureContext<Guid> context)
            : this(context.Id, context.Name)
        { }

        #endregion //Constructors

        #region Properties

        public Guid Id
        {
            get 
            {
                return _id;
            }
            set 
            {
                // ValidateId runs before the equality check, so a subclass can reject an id even
                // when it equals the current one.
                ValidateId(value);
                if (_id != value)
                {
                    SetValue("Id", value, _id, _ => 
                    {
                        _id = value;
                    }, false);
                }
            }
        }

        public IMultiCulture<String> Name
        {
            get 
            {
                return _name;
            }
            set 
            {
                // Name cannot be null; ToString and the INameDescription view read _name.Current
                // without a null check.
                ValidationHelper.ValidateNonNullArgument(value, "Name");
                if (_name != value)
                {
                    SetValue("Name", value, _name, _ =>
                    {
                        _name = value;
                    });
                }
            }
        }

        String LorsaRa.Common.INameDescription.Name 
        {
            get 
            {
                // Returns the text for the current culture from the multi-culture name.
                return _name.Current;
            }
        }

        public IMultiCulture<String> Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    SetValue("Description", value, _description, _ =>
                    {
                        _description = value;
                    });
                }
            }
        }

        String LorsaRa.Common.INameDescription.Description
        {
            get
            {
                if (_description == null)
                {
                    return null;
                }
                return _description.Current;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so adding or removing here changes this material and
        /// raises notifications.
        /// </summary>
        public IList<IContext<Guid>> Groups 
        {
            get 
            {
                return _groups;
            }
        }

        IEnumerable<IContext<Guid>> IGroupable<IContext<Guid>>.Groups
        {
            get 
            {
                return _groups;
            }
        }

        #endregion //Properties

        #region Methods

        public virtual void RegisterEventHandlers()
        {
            RegisterSubChange(true, _groups, "Groups");
            RegisterSubChange(true, _name, "Name");
            // Registers the same "Groups" subscription as the constructor and adds Name and
            // Description.
            RegisterSubChange(true, _description, "Description");
        }

        public override String ToString()
        {
            return Name.Current;
        }

        public override void Serialize(LorsaRa.Common.XML.ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(_id, "Id");
            data.Add(_name, "Name", SerializationType.Name);
            data.Add(_description, "Description", SerializationType.Name);
            // Groups are written as an array by name; the Activator reads them back through the
            // "Groups" key.
            data.AddArray(_groups, "Groups", true, SerializationType.Name);
        }

        #region IEquatable<IId<Guid>> Members

        public Boolean Equals(IId<Guid> other)
        {
            // Null is never equal; a non-IId object passed to Equals(object) becomes null through
            // the as cast and ends here.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only Id is compared, so materials with different names but the same Id count as
            // equal.
            return this.Id == other.Id;
        }

        public override Boolean Equals(object obj)
        {
            return Equals(obj as IId<Guid>);
        }

        #endregion

        #region Hashing

        public override Int32 GetHashCode()
        {
            // Uses Id alone, matching Equals so equal materials hash alike.
            return Id.GetHashCode();
        }

        #endregion //Hashing

        #region Helper methods

        /// <summary>
        /// Empty by default; subclasses can override it to reject ids, and Id's setter calls it
        /// before storing.
        /// </summary>
        protected virtual void ValidateId(Guid id)
        { }

        #endregion //Helper methods

        #region ICloneable Members

        protected override Object DoClone(Object context)
        {
            Material res = base.DoClone(context) as Material;
            // The clone gets its own copy of the name, so renaming the clone does not rename this
            // material.
            res.Name = LorsaRa.Common.Helper.CloneOrDefault(Name);
            if (Description != null)
            {
                res.Description = LorsaRa.Common.Helper.CloneOrDefault(Description);
            }
            // A new list is built so that adding or removing groups on the clone does not touch
            // this list; the context objects themselves are shared.
            NotifyChangeList<IContext<Guid>> groups = new NotifyChangeList<IContext<Guid>>();
            foreach (IContext<Guid> item in this.Groups)
            {
                groups.Add(item);
            }
            res._groups = groups;
            return res;
        }

        #endregion //ICloneable Members

        #endregion //Methods

        #region Helper classes

        public new class Activator : DynamicProperties.Activator
        {
            #region Methods

            public override Object CreateObject(LorsaRa.Common.XML.IDeserializationData data)
            {
                // Returns a default Material with a fresh Guid and the name "Material";
                // FillProperties replaces these afterwards.
                return new Material();
            }

            public override void FillProperties(LorsaRa.Common.XML.IDeserializationData data, Object item)
            {
                base.FillProperties(data, item);
                Material m = item as Material;
                // The unboxing cast needs a Guid value under "Id"; a missing null value fails with
                // a NullReferenceException.
                m.Id = (Guid) data.GetPropertyValue("Id");
                m.Name = (IMultiCulture<String>) data.GetPropertyValue("Name");
                m.Description = (IMultiCulture<String>)data.GetPropertyValue("Description");
                IEnumerable<IContext<Guid>> groups = data.GetPropertyValue("Groups") as IEnumerable<IContext<Guid>>;
                // Groups are added only when the data holds a usable sequence; otherwise the list
                // stays empty.
                if (groups != null)
                {
                    m.Groups.Add(groups);
                }
            }

            #endregion //Methods
        }

        #endregion //Helper classes
    }
}
