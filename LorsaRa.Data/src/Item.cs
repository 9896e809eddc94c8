/*
 * Defines the base item type: a dynamic-property object with a Guid identity and an origin
 * recording the source id and the item id it came from. Equality and hashing use only Id, while
 * OriginalIdComparer and OriginEquals compare origins instead. New instances and clones each get a
 * fresh Guid. Deserialization through the nested Activator writes the fields directly rather than
 * going through the setters. The non-generic Item closes the self-referencing generic over itself.
 */
namespace LorsaRa.Data
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.PropertyDefinitions;
    using System;
    using System.Collections.Generic;
    using LorsaRa.Common.XML;

    public class Item<T> : DynamicPropertiesWithParent<T>, IEquatable<Item<T>>, IIdWritable<Guid>, IItemWithOriginWritable<Guid>
        where T : Item<T>
    {
        public static readonly IProperty IdProperty;
        public static readonly IEqualityComparer<T> OriginalIdComparer;

        private Guid _id;
        private ItemOrigin<T, Guid> _origin;

        static Item()
        {
            // Matches items by Origin.ItemId alone and ignores SourceId, so items from different
            // sources with equal original ids compare equal here; the hash uses the same key to
            // stay consistent.
            OriginalIdComparer = new EqualityComparison<T>(
                    (item1, item2) => item1.Origin.ItemId == item2.Origin.ItemId
                ).ToEqualityComparer(item => item.Origin.ItemId.GetHashCode());

            IdProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<Item<T>>(
                "Id",
                false,
                false,
                new LorsaRa.Common.Collections.ResourceValue<string>("Id")
                );
        }

        public Item()
            : base()
        {
            // Every new item gets a distinct identity; deserialization overwrites it with the
            // stored Id.
            this._id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets unique id.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this.SetValue("Id", value != this._id, value, this._id, _ =>
                    {
                        this._id = value;
                    });
            }
        }

        /// <summary>
        /// Gets or sets the item origin.
        /// </summary>
        public ItemOrigin<T, Guid> Origin
        {
            get
            {
                return this._origin;
            }
            set
            {
                // ItemOrigin is a struct, so this compares source and item ids by value; an equal
                // origin raises no change.
                this.SetValue("Origin", !value.Equals(this._origin), value, this._origin, _ =>
                    {
                        this._origin = value;
                    });
            }
        }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // Appends IdProperty to the properties inherited from the base class, so derived
                // lists include Id after the base entries.
                return base.AvailableProperties.Concat(new IProperty[] { Item<T>.IdProperty });
            }
        }

        public static bool operator ==(Item<T> id1, Item<T> id2)
        {
            // Null on both sides is equal, and null on one side only is unequal; otherwise
            // Equals(Item<T>) compares Ids.
            var isLeftOperandNull = id1.IsNull();
            var isRightOperandNull = id2.IsNull();
            return (isLeftOperandNull && isRightOperandNull) ||
                (!isLeftOperandNull && id1.Equals(id2));
        }

        public static bool operator !=(Item<T> id1, Item<T> id2)
        {
            return !(id1 == id2);
        }

        public override bool Equals(object obj)
        {
            return obj is Item<T> ? this.Equals(obj as Item<T>) : false;
        }

        public bool Equals(IId<Guid> other)
        {
            return other != null ? this.Id == other.Id : false;
        }

        public override int GetHashCode()
        {
            // Hashing on Id matches the Id-based Equals, so a clone, which has a new Id, is
            // neither equal to nor hashed with its original.
            return this.Id.GetHashCode();
        }

        public bool Equals(Item<T> other)
        {
            return !other.IsNull() ? this.Id == other.Id : false;
        }

        #region Members From IItemWithOriginWritable<Guid>

        public Guid SourceId
        {
            get
            {
                return this.Origin.SourceId;
            }
            set
            {
                // ItemOrigin exposes no setters, so changing one part builds a new origin that
                // keeps the other part, and the Origin setter raises the change.
                this.Origin = new ItemOrigin<T, Guid>(value, this.Origin.ItemId);
            }
        }

        public Guid OriginalId
        {
            get
            {
                return this.Origin.ItemId;
            }
            set
            {
                this.Origin = new ItemOrigin<T, Guid>(this.Origin.SourceId, value);
            }
        }

        #endregion

        #region Members Of IItemWithOrigin<Guid>

        Guid IItemWithOrigin<Guid>.SourceId
        {
            get
            {
                return this.Origin.SourceId;
            }
        }

        Guid IItemWithOrigin<Guid>.OriginalId
        {
            get
            {
                return this.Origin.ItemId;
            }
        }

        #endregion

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Id and Origin are written under names that Activator.FillProperties reads back.
            data.AddValueType(this._id, "Id");
            data.AddValueType(this._origin, "Origin");
        }

        /// <summary>
        /// Unlike OriginalIdComparer, this needs both SourceId and ItemId to match, and it rejects
        /// null arguments.
        /// </summary>
        public static bool OriginEquals(Item<T> a, Item<T> b)
        {
            ValidationHelper.ValidateNonNullArgument(a, "a");
            ValidationHelper.ValidateNonNullArgument(b, "b");

            return a.Origin.SourceId == b.Origin.SourceId &&
                a.Origin.ItemId == b.Origin.ItemId;
        }

        protected override object DoClone(object context)
        {
            var item = base.DoClone(context) as Item<T>;
            // Set through the Id setter after base cloning, so the copy never shares the
            // original's identity and the change goes through SetValue.
            item.Id = Guid.NewGuid();

            return item;
        }

        public class Activator : DynamicPropertiesWithParent<T>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Item<T>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var theItem = item as Item<T>;

                // Writing the fields directly restores the stored values without raising property
                // changes.
                theItem._id = (Guid)data.GetPropertyValue("Id");
                theItem._origin = (ItemOrigin<T, Guid>)data.GetPropertyValue("Origin");
            }
        }
    }

    /// <summary>
    /// Item without a derived type of its own, the base of subjects.
    /// </summary>
    public class Item : Item<Item>
    {
        public new class Activator : Item<Item>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new Item();
            }
        }
    }
}
