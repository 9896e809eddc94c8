namespace LorsaRa.Common
{
   using LorsaRa.Common.Collections;
   using LorsaRa.Common.Events;
   using LorsaRa.Common.MVVM;
   using LorsaRa.Common.PropertyDefinitions;
   using LorsaRa.Common.XML;
   using System;

   /// <summary>
   /// A class that tracks quantities of items. I.e. 2 x Grid or 4 x Resistor
   /// </summary>
   /// <typeparam name="I">Type of the item this quantity of </typeparam>
   /// <typeparam name="Q">Type of quantity</typeparam>
   public class ItemQuantityWritable<I, Q> : ItemQuantity<I, Q>, IItemQuantityWritable<I, Q>
      where Q : struct
   {
      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="item">Item</param>
      /// <param name="quantity">Quantity</param>
      public ItemQuantityWritable(I item, Q quantity) : base(item, quantity)
      {
      }

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="item">Item</param>
      public ItemQuantityWritable(I item)
         : base(item)
      {
      }

      /// <summary>
      /// Get/Set the item.
      /// </summary>
      public new I Item
      {
         // This hides the base Item; code that holds a base-typed reference still sees the base
         // property.
         get
         {
            return ItemInternal;
         }
         set
         {
            // Routed through ItemInternal, so null is rejected, an equal value is ignored, and
            // sub-change tracking moves to the new item.
            ItemInternal = value;
         }
      }

      /// <summary>
      /// Get/Set the quantity for item.
      /// </summary>
      public new Q Quantity
      {
         get
         {
            return QuantityInternal;
         }
         set
         {
            // An unchanged quantity raises no PropertyChanged, because the base class compares the
            // value first.
            QuantityInternal = value;
         }
      }

      /// <summary>
      /// Cast a IItem to a ItemQuantityWritable. The quantity will be 1.
      /// </summary>
      /// <param name="item">The item destination</param>
      /// <returns>A instance of class</returns>
      public static implicit operator ItemQuantityWritable<I, Q>(I item)
      {
         // A null item converts to null here instead of throwing during construction.
         if (item == null)
         {
            return null;
         }
         return new ItemQuantityWritable<I, Q>(item);
      }

      /// <summary>
      /// Activator class for deserialization of <see cref="ItemQuantityWritable{I, Q}"/> class.
      /// </summary>
      new public class Activator : ItemQuantity<I, Q>.Activator
      {
         /// <summary>
         /// Creates an <see cref="ItemQuantity"/>
         /// </summary>
         /// <param name="data">Serialized data from <see cref="ISerializationData"/></param>
         public override object CreateObject(IDeserializationData data)
         {
            var item = (I)data.GetPropertyValue(nameof(Item));
            var quantity = (Q)data.GetPropertyValue(nameof(Quantity));

            // Must build the writable subclass, or data written by this type would deserialize as
            // a read-only ItemQuantity.
            return new ItemQuantityWritable<I, Q>(item, quantity);
         }
      }
   }
}
