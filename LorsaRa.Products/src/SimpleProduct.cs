/*
 * Product with multi-culture Name and Type values kept in fields. Other attributes such as
 * Producer and Groups are kept in the inherited dynamic property store and addressed through
 * property definitions from Helper. The static constructor builds property definitions for Name
 * and Type, and AvailableProperties appends them to the dynamic ones so both kinds are listed
 * together. Serialize, DoClone and Activator cover the two fields on top of the base handling.
 * FillProperties also moves values from older stored layouts into the dynamic store.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Products
{
    [System.Diagnostics.DebuggerDisplay("{Name} - {Type}")]
    public class SimpleProduct : DynamicProperties
    {
        #region Fields

        private IMultiCulture<string> _type;
        private IMultiCulture<string> _name;

        #endregion

        #region Initialization

        /// <summary>
        /// Runs before any use of NameProperty or TypeProperty and assigns both readonly fields.
        /// Each property is put in the "Group_General" resource group, and its sort path is set to
        /// "Current".
        /// </summary>
        static SimpleProduct()
        {
            IProperty property;

            //Group
            ResourceValue<string> group = new ResourceValue<string>("Group_General");

            //fields
            property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SimpleProduct>(nameof(Name), false, false, new ResourceValue<string>("Name"));
            NameProperty = property;
            Metadata.Group.SetValue(property.Metadata, group);
            // Sorting follows the Current member of the multi-culture value, the same text that
            // ToString returns.
            Metadata.SortPath[property.Metadata] = "Current";

            property = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SimpleProduct>(nameof(Type), false, false, new ResourceValue<string>("Type"));
            TypeProperty = property;
            Metadata.Group.SetValue(property.Metadata, group);
            Metadata.SortPath[property.Metadata] = "Current";

        }
        public SimpleProduct()
        {
        }

        /// <summary>
        /// Assigns the fields directly, so construction raises no property change notifications.
        /// </summary>
        public SimpleProduct(IMultiCulture<string> name, IMultiCulture<string> type) : this()
        {
            _name = name;
            _type = type;
        }

        #endregion

        public static readonly IProperty NameProperty;
        public static readonly IProperty TypeProperty;

        /// <summary>
        /// Iterator that yields the two field-backed property definitions each time it is
        /// enumerated. It is appended to the dynamic properties in AvailableProperties.
        /// </summary>
        protected static IEnumerable<IProperty> ClrProperties
        {
            get
            {
                yield return NameProperty;
                yield return TypeProperty;
            }
        }

        #region Properties

        public IMultiCulture<string> Name
        {
            get { return _name; }
            set
            {
                // Returns early when the value compares equal with ==. This does the same job as
                // the changed flag that the Type setter passes to SetValue.
                if (_name == value)
                    return;
                SetValue("Name", value, ref _name, false);
            }
        }

        public IMultiCulture<string> Type
        {
            get { return _type; }
            set { SetValue("Type", (value != _type), value, ref _type, false); }
        }

        public Subject Producer
        {
            // Producer has no field. It is read from and written to the dynamic property store
            // under Helper.ProducerProperty, which is also where Activator puts Producer values
            // from older data.
            get { return this.Value<Subject>(Helper.ProducerProperty); }
            set { SetValue(Helper.ProducerProperty, value); }
        }

        public Group[] Groups
        {
            get { return this.Value<Group[]>(Helper.GroupsProperty); }
            set { SetValue(Helper.GroupsProperty, value); }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            // Lists the base dynamic properties first, followed by Name and then Type.
            get { return base.AvailableProperties.Concat(ClrProperties); }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // When Name is null, the base text is returned instead of dereferencing Name.Current.
            if (TypeHelper.IsNull(Name))
                return base.ToString();
            return Name.Current;
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Writes after the base data. The "Type" and "Name" keys match the nameof(Type) and
            // nameof(Name) keys that Activator.FillProperties reads.
            data.AddReferenceType(_type, "Type");
            data.AddReferenceType(_name, "Name");
        }

        protected override object DoClone(object context)
        {
            var result = base.DoClone(context) as SimpleProduct;
            // Replaces the fields of the clone produced by the base with the results of
            // CloneOrDefault, passing null as the default.
            result._name = LorsaRa.Common.Helper.CloneOrDefault(_name, null);
            result._type = LorsaRa.Common.Helper.CloneOrDefault(_type, null);
            return result;
        }

        #endregion

        #region Activator

        public class Activator : LorsaRa.Common.Collections.DynamicProperties.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // Returns an empty product. The base and the code below fill its fields and
                // dynamic values from the data afterwards.
                return new SimpleProduct();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                SimpleProduct simpleProduct = (SimpleProduct)item;
                // The fields are assigned directly, bypassing the setters, so no change
                // notifications are raised.
                simpleProduct._name = (IMultiCulture<string>)data.GetPropertyValue(nameof(Name));
                simpleProduct._type = (IMultiCulture<string>)data.GetPropertyValue(nameof(Type));
                // For data whose reader version is below 14, Producer and Memo are stored as named
                // properties. Each one that is not null is copied into its dynamic property slot.
                if (data.Reader.Version < 14)
                {
                    var producer = (Subject)data.GetPropertyValue("Producer");
                    var supplier = (Subject)data.GetPropertyValue("Supplier");
                    var memo = (IMultiCulture<string>)data.GetPropertyValue("Memo");
                    if (producer != null)
                        simpleProduct.SetValueFast(Helper.ProducerProperty, producer);
                    if (memo != null)
                        simpleProduct.SetValueFast(Helper.MemoProperty, memo);
                }
                // For reader versions below 47, Groups is a named property. It is moved into the
                // dynamic store only when it holds at least one group.
                if (data.Reader.Version < 47)
                {
                    var groups = (Group[])data.GetPropertyValue("Groups");
                    if (!groups.IsNullOrEmpty())
                        simpleProduct.SetValueFast(Helper.GroupsProperty, groups);
                }
            }
        }

        #endregion
    }
}
