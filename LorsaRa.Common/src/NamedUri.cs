namespace LorsaRa.Common
{
   using LorsaRa.Common.Collections;
   using LorsaRa.Common.PropertyDefinitions;
   using LorsaRa.Common.XML;
   using System;

   /// <summary>
   /// Named Uri, containing an uri and a name
   /// </summary>
   public class NamedUri : INamedUri, ISerializable
   {
      /// <summary>
      /// Property for the <see cref="Uri"/> property.
      /// </summary>
      public static readonly IProperty UriProperty = PropertyDefinitions.Helper.PropertyOf<NamedUri>
      (
         "Uri",
         false,
         false,
         new ResourceValue<string>("Uri")
      );

      /// <summary>
      /// Both fields are set only in the constructor, so a NamedUri does not change after it is
      /// created.
      /// </summary>
      private IUri _uri;
      private string _name;

      /// <summary>
      /// Class constructor.
      /// </summary>
      public NamedUri()
      {
      }

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="uri">Uri</param>
      /// <param name="name">Name</param>
      public NamedUri(IUri uri, string name)
      {
         _uri = uri;
         _name = name;
      }

      /// <summary>
      /// Gets the Uri.
      /// </summary>
      public IUri Uri
      {
         get
         {
            return _uri;
         }
      }

      /// <summary>
      /// Gets the name
      /// </summary>
      public string Name
      {
         get
         {
            return _name;
         }
      }

      /// <summary>
      /// Returns a string with the name.
      /// </summary>
      public override string ToString()
      {
         // Returns null when the instance was built without a name.
         return Name;
      }

      /// <summary>
      /// Serialize the objects properties.
      /// </summary>
      /// <param name="data">Store to writer.</param>
      public void Serialize(ISerializationData data)
      {
         // The names "Name" and "Uri" must match the ones CreateObject reads.
         data.AddReferenceType(_name, "Name");
         data.Add(_uri, "Uri");
      }

      /// <summary>
      /// Activator class for deserialization of <see cref="NamedUri"/> class.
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
         /// Creates an <see cref="NamedUri"/>
         /// </summary>
         /// <param name="data">Serialized data from <see cref="ISerializationData"/></param>
         public object CreateObject(IDeserializationData data)
         {
            // A missing Uri or Name becomes null instead of throwing.
            return new NamedUri(data.GetPropertyValue("Uri", (IUri)null), data.GetPropertyValue("Name", (string)null));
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
