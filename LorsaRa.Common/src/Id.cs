namespace LorsaRa.Common
{
   using LorsaRa.Common.XML;

   /// <summary>
   /// Id class that implements <see cref="IId{T}"/> interface
   /// </summary>
   /// <typeparam name="T">Type of the unique identifier, should be of value type or of <see cref="System.String"/> type.</typeparam>
   public class Id<T> : IdBase<T>, ISerializable
   {
      /// <summary>
      /// Holds the default of T until SetId runs, which is the state after the protected
      /// constructor and during deserialization.
      /// </summary>
      private T _id;

      /// <summary>
      /// Constructor which takes unique identifier as it's only parameter.
      /// </summary>
      /// <param name="id">Unique identifier / id.</param>
      public Id(T id)
      {
         // Goes through SetId so that a derived Validate override also checks constructor input.
         SetId(id);
      }

      /// <summary>
      /// Protected constructor to be used by inherited classes
      /// </summary>
      protected Id()
      {
      }

      /// <summary>
      /// Serializes the unique identifier.
      /// </summary>
      public virtual void Serialize(ISerializationData data)
      {
         // The key "Id" must match the name read back in Activator.FillProperties.
         data.Add(_id, "Id");
      }

      /// <summary>
      /// Gets the unique identifier.
      /// </summary>
      protected override T GetId()
      {
         return _id;
      }

      /// <summary>
      /// Sets the unique identifier
      /// </summary>
      protected void SetId(T id)
      {
         // Validation runs before the field is assigned, so an id that fails Validate leaves the
         // previous value in place.
         Validate(id);

         _id = id;
      }

      /// <summary>
      /// Virtual validate method
      /// </summary>
      /// <param name="id">New unique identifier, should be validated in inherited classes</param>
      protected virtual void Validate(T id)
      {
      }

      /// <summary>
      /// Activator class for deserialization of <see cref="Id"/> class.
      /// </summary>
      public class Activator : IObjectActivator
      {
         /// <summary>
         /// Return <see cref="bool.True"/>, since properties can be filled.
         /// </summary>
         public bool CanFillProperties
         {
            get
            {
               // Returning true makes the serializer call FillProperties on the empty instance
               // built by CreateObject.
               return true;
            }
         }

         /// <summary>
         /// Creates an instance of <see cref="Id"/> class.
         /// </summary>
         /// <param name="data">Serialized data from <see cref="ISerializationData.Serialize(object)"/>, nothing serialized should be read from this object.</param>
         public virtual object CreateObject(IDeserializationData data)
         {
            // Builds an Id with no value; the value is only set later by FillProperties.
            return new Id<T>();
         }

         /// <summary>
         /// Fills the unique identifier.
         /// </summary>
         public virtual void FillProperties(IDeserializationData data, object item)
         {
            (item as Id<T>).SetId((T)data.GetPropertyValue("Id"));
         }
      }
   }
}
