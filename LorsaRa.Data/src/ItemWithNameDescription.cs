/*
 * Extends Item<T> with multi-culture Name and Description values. Both are registered as
 * properties, with sort path and group metadata, and appended to AvailableProperties after Id.
 * Plain-string access through INameDescription returns the current or default culture text. Inner
 * changes are tracked with RegisterSubChange, both in RegisterEventHandlers and after
 * deserialization, because the Activator writes the fields directly. Clones get a new Id from
 * Item<T> and CloneOrDefault results for name and description.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Events;
    using LorsaRa.Common.PropertyDefinitions;
    using LorsaRa.Common.XML;
    using System.Collections.Generic;

    public class ItemWithNameDescription<T> : Item<T>, IMultiCultureNameDescription
        where T : ItemWithNameDescription<T>
    {
        public static readonly IProperty NameProperty;
        public static readonly IProperty DescriptionProperty;

        private IMultiCulture<string> _name;
        private IMultiCulture<string> _description;

        static ItemWithNameDescription()
        {
            // One variable is reused, so the metadata lines after each registration apply to the
            // property registered just before them.
            IProperty prop;

            ItemWithNameDescription<T>.NameProperty = prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ItemWithNameDescription<T>>(
                "Name",
                false,
                false,
                new LorsaRa.Common.Collections.ResourceValue<string>("Name")
                );

            // Sort path "Current" is set on the property metadata, next to the General group.
            Metadata.SortPath[prop.Metadata] = "Current";
            Metadata.Group[prop.Metadata] = LorsaRa.Common.Properties.Resources.Group_General;

            ItemWithNameDescription<T>.DescriptionProperty = prop = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ItemWithNameDescription<T>>(
                "Description",
                false,
                false,
                new LorsaRa.Common.Collections.ResourceValue<string>("Description")
                );

            Metadata.SortPath[prop.Metadata] = "Current";
            Metadata.Group[prop.Metadata] = LorsaRa.Common.Properties.Resources.Group_General;
        }

        /// <summary>
        /// Gets or sets regional name.
        /// </summary>
        public IMultiCulture<string> Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // An equal value returns early, before SetValue, so no change is raised for it.
                if (this._name == value)
                {
                    return;
                }

                this.SetValue("Name", value, this._name, _ =>
                {
                    this._name = value;
                }, true);
            }
        }

        string INameDescription.Name
        {
            get
            {
                return this.Name.CurrentOrDefault();
            }
        }

        /// <summary>
        /// Gets or sets regional description.
        /// </summary>
        public IMultiCulture<string> Description
        {
            get
            {
                return this._description;
            }
            set
            {
                if (this._description == value)
                {
                    return;
                }

                this.SetValue("Description", value, this._description, _ =>
                {
                    this._description = value;
                }, true);
            }
        }

        string INameDescription.Description
        {
            get
            {
                return this.Description.CurrentOrDefault();
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                return base.AvailableProperties.Concat(new IProperty[] { ItemWithNameDescription<T>.NameProperty, ItemWithNameDescription<T>.DescriptionProperty });
            }
        }

        public override void RegisterEventHandlers()
        {
            base.RegisterEventHandlers();

            // Registers the current name and description objects under their property names; the
            // Activator repeats this because it bypasses the setters.
            this.RegisterSubChange(true, this._name, "Name");
            this.RegisterSubChange(true, this._description, "Description");
        }

        public override string ToString()
        {
            // Falls back to the base text when no name is set.
            return this._name != null ? this._name.ToString() : base.ToString();
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(this._name, "Name", SerializationType.Unknown);
            data.Add(this._description, "Description", SerializationType.Unknown);
        }

        protected override object DoClone(object context)
        {
            var item = base.DoClone(context) as ItemWithNameDescription<T>;
            // The clone receives CloneOrDefault results of this item's name and description.
            item._name = this._name.CloneOrDefault();
            item._description = this._description.CloneOrDefault();

            return item;
        }

        public class Activator : Item<T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new ItemWithNameDescription<T>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var theItem = item as ItemWithNameDescription<T>;

                // Direct field writes skip the setters, so the sub-change registration below has
                // to be done by hand.
                theItem._name = (IMultiCulture<string>)data.GetPropertyValue("Name");
                theItem._description = (IMultiCulture<string>)data.GetPropertyValue("Description");

                theItem.RegisterSubChange(true, theItem._name, "Name");
                theItem.RegisterSubChange(true, theItem._description, "Description");
            }
        }
    }
}

namespace LorsaRa.Data
{
    using LorsaRa.Common.XML;

    /// <summary>
    /// Non-generic closure of ItemWithNameDescription&lt;T&gt; over itself; its Activator creates
    /// this concrete type.
    /// </summary>
    public class ItemWithNameDescription : ItemWithNameDescription<ItemWithNameDescription>
    {
        public new class Activator : ItemWithNameDescription<ItemWithNameDescription>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new ItemWithNameDescription();
            }
        }
    }
}
