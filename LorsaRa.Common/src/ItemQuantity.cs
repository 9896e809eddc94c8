namespace LorsaRa.Common
{
   using LorsaRa.Common.Collections;
   using LorsaRa.Common.Events;
   using LorsaRa.Common.MVVM;
   using LorsaRa.Common.PropertyDefinitions;
   using LorsaRa.Common.XML;
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// A class that tracks quantities of items. I.e. 2 x Grid or 4 x Resistor
   /// </summary>
   /// <typeparam name="I">Type of the item this quantity of </typeparam>
   /// <typeparam name="Q">Type of quantity</typeparam>
   public class ItemQuantity<I, Q> : NotifyPropertyChange, IItemQuantity<I, Q>, ISerializable
      where Q : struct
   {
      /// <summary>
      /// Property for the <see cref="Quantity"/> property.
      /// </summary>
      public static readonly IProperty QuantityProperty = PropertyDefinitions.Helper.PropertyOf<ItemQuantity<I, Q>>
      (
         "Quantity",
         true,
         true,
         new ResourceValue<string>("Quantity")
      );

      /// <summary>
      /// Property for the <see cref="Item"/> property.
      /// </summary>
      public static readonly IProperty ItemProperty = PropertyDefinitions.Helper.PropertyOf<ItemQuantity<I, Q>>
      (
         "Item",
         true,
         true
      );

      /// <summary>
      /// Never null after construction, because both the constructor and the ItemInternal setter
      /// validate it.
      /// </summary>
      private I _item;
      private Q _quantity;

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="item">Item</param>
      /// <param name="quantity">Quantity</param>
      public ItemQuantity(I item, Q quantity)
      {
         // Validation happens before any state is set, so a null item throws before change
         // tracking is registered.
         Validate(item);

         _item = item;
         _quantity = quantity;

         // Registers the item so that changes inside it raise change notifications on this
         // quantity under the name "Item".
         RegisterSubChange(true, item, "Item");
      }

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="item">Item</param>
      public ItemQuantity(I item)
         : this(item, TypeHelper.ConvertTo<Q>(1))
      {
      }

      /// <summary>
      /// Get the item.
      /// </summary>
      public I Item
      {
         get
         {
            return ItemInternal;
         }
      }

      /// <summary>
      /// Get the quantity for item.
      /// </summary>
      public Q Quantity
      {
         get
         {
            return QuantityInternal;
         }
      }

      /// <summary>
      /// Cast a IItem to a ItemQuantity. The quantity will be 1.
      /// </summary>
      /// <param name="item">The item destination</param>
      /// <returns>A instance of ItemQuantity class</returns>
      public static implicit operator ItemQuantity<I, Q>(I item)
      {
         // A null item converts to null instead of throwing in the constructor's validation.
         if (item == null)
         {
            return null;
         }
         return new ItemQuantity<I, Q>(item);
      }

      /// <summary>
      /// Gets the hash code of the current instance.
      /// </summary>
      /// <remarks>The .NET framework recommends that you override <see cref="System.Object.GetHashCode"/> method when overriding <see cref="System.Object.Equals(object)"/> method. Combines the hash codes of item and quantity, or returns the hash code of the base class if there is no item.</remarks>
      public override int GetHashCode()
      {
         // The null case is reached only if a subclass overrides Validate to allow null; it then
         // falls back to the reference hash.
         if(Item == null)
         {
            return base.GetHashCode();
         }

         // Both item and quantity take part in the hash, because equality without a comparer
         // checks both.
         return Item.GetHashCode() + Quantity.GetHashCode();
      }

      /// <summary>
      /// Returns a string with quantity and item.
      /// </summary>
      public override string ToString()
      {
         return String.Format("{0} x {1}", Quantity, Item);
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      /// <param name="comparison">compare function used if given value is not same type as the IItemQuantity TValue</param>
      public bool Equals(IItemQuantity<I, Q> other, EqualityComparison<I> comparison)
      {
         if (other == null)
         {
            return false;
         }

         if (Object.ReferenceEquals(this, other))
         {
            return true;
         }

         // When a comparer is given, only the items are compared and the quantity is ignored, so 2
         // x A and 5 x A are equal under it.
         if (comparison != null)
         {
            return comparison(Item, other.Item);
         }
         else
         {
            if (Quantity.Equals(other.Quantity))
            {
               // Without a comparer, the quantities must match and the items must match by their
               // own Equals.
               return Item.Equals(other.Item);
            }
         }

         return false;
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      public bool Equals(IItemQuantity<I, Q> other)
      {
         return Equals(other, null);
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      public override bool Equals(object obj)
      {
         return (obj is IItemQuantity<I, Q>) && Equals(obj as IItemQuantity<I, Q>);
      }

      /// <summary>
      /// Serialize the objects properties.
      /// </summary>
      /// <param name="data">Store to writer.</param>
      public void Serialize(ISerializationData data)
      {
         data.Add(_item, "Item");
         // The names "Item" and "Quantity" must match what the Activator reads back.
         data.AddValueType(_quantity, "Quantity");
      }

      /// <summary>
      /// Gets the <see cref="ItemQuantity{I, Q}"/> item
      /// </summary>
      protected I ItemInternal
      {
         get
         {
            return _item;
         }
         set
         {
            // Validation runs before the equality check, so assigning null throws even when the
            // current item is also null.
            Validate(value);

            // Assigning an equal item returns early, so no change notification is raised.
            if (EqualityComparer<I>.Default.Equals(_item, value))
            {
               return;
            }

            // The final true passes on the sub-change registration, so the new item is tracked
            // instead of the old one.
            SetValue<I>(nameof(Item), value, ref _item, true);
         }
      }

      /// <summary>
      /// Gets the <see cref="ItemQuantity{I, Q}"/> quantity
      /// </summary>
      protected Q QuantityInternal
      {
         get
         {
            return _quantity;
         }
         set
         {
            // The change flag is worked out here, so an equal quantity raises no notification.
            SetValue
               (
                  nameof(Quantity),
                  value.Equals(_quantity) == false,
                  value,
                  ref _quantity
               );
         }
      }

      /// <summary>
      /// Validate the parameters of this instance
      /// </summary>
      /// <param name="item">Item</param>
      protected virtual void Validate(I item)
      {
         ValidationHelper.ValidateNonNullArgument(item, nameof(item));
      }

      /// <summary>
      /// Clones the instance, including its item.
      /// </summary>
      protected override object DoClone(object context)
      {
         var result = base.DoClone(context) as ItemQuantity<I, Q>;

         // An item with a context-aware clone receives the same context, so shared references stay
         // consistent across one clone operation.
         if (_item is ICloneableWithContext)
         {
            result._item = (I)((_item as ICloneableWithContext).Clone(context));
         }
         else
         {
            result._item = Helper.CloneOrThis(_item);
         }

         // The clone registers its own item for sub-changes; otherwise it would keep forwarding
         // events from the original's item.
         result.RegisterSubChange(true, result._item, "Item");

         return result;
      }

      /// <summary>
      /// Activator class for deserialization of <see cref="ItemQuantity{I, Q}"/> class.
      /// </summary>
      public class Activator : IObjectActivator
      {
         /// <summary>
         /// Return <see cref="bool.False"/>, since properties not can be filled.
         /// </summary>
         public bool CanFillProperties
         {
            get
            {
               return false;
            }
         }

         /// <summary>
         /// Creates an <see cref="ItemQuantity"/>
         /// </summary>
         /// <param name="data">Serialized data from <see cref="ISerializationData"/></param>
         public virtual object CreateObject(IDeserializationData data)
         {
            // Both casts throw if a property is missing or has an unexpected type; a null item is
            // rejected by the constructor.
            var item = (I)data.GetPropertyValue(nameof(Item));
            var quantity = (Q)data.GetPropertyValue(nameof(Quantity));

            return new ItemQuantity<I, Q>(item, quantity);
         }

         /// <summary>
         /// Not Implemented, since it can't be used.
         /// </summary>
         public void FillProperties(IDeserializationData data, object item)
         {
            throw new NotImplementedException();
         }
      }
   }
}
