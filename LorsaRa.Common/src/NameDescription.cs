namespace LorsaRa.Common
{
   using LorsaRa.Common.Collections;
   using LorsaRa.Common.Events;
   using LorsaRa.Common.PropertyDefinitions;
   using LorsaRa.Common.XML;
   using System;
   using System.Collections.Generic;

   /// <summary>
   /// Name/Description with name and description that triggers changed events.
   /// </summary>
   public class NameDescription : NotifyPropertyChange, INameDescription, IComparable, ISerializable, IHaveAvailableProperties
   {
      /// <summary>
      /// Property for the <see cref="Name"/> property.
      /// </summary>
      public static readonly IProperty NameProperty = PropertyDefinitions.Helper.PropertyOf<NameDescription>
      (
         "Name",
         false,
         false,
         new ResourceValue<string>("Name")
      );

      /// <summary>
      /// Property for the <see cref="Description"/> property.
      /// </summary>
      public static readonly IProperty DescriptionProperty = PropertyDefinitions.Helper.PropertyOf<NameDescription>
      (
         "Description",
         false,
         false,
         new ResourceValue<string>("Description")
      );

      private string _name;
      private string _description;

      /// <summary>
      /// Used by serializer. Should not be used while creating new instances
      /// </summary>
      protected NameDescription()
      {
      }

      /// <summary>
      /// Creae an instance with given attributes.
      /// </summary>
      /// <param name="name">The name of the instance, should not be <see langword="null" /> or empty.</param>
      /// <param name="description">The description of the instance.</param>
      /// <exception cref="System.ArgumentNullException"><paramref name="name" /> Cannot be null or empty.</exception>
      /// <exception cref="System.ArgumentException"><paramref name="name" /> Cannot be null or empty.</exception>		
      public NameDescription(string name, string description = null)
      {
         // Checks the name before any field is set, so an invalid name leaves no half-built
         // object.
         ValidationHelper.ValidateNonNullOrEmptyArgument(name, "Name");

         _name = name;
         _description = description;
      }

      /// <summary>
      /// The name. Cannot be null or empty.
      /// </summary>
      /// <exception cref="System.ArgumentNullException"><see cref="Name"/> Cannot be null or empty.</exception>		
      /// <exception cref="System.ArgumentException"><see cref="Name"/> Cannot be null or empty.</exception>		
      public string Name
      {
         get
         {
            return _name;
         }
         set
         {
            // Null or empty names throw even when an equal value is assigned.
            ValidationHelper.ValidateNonNullOrEmptyArgument(value, "Name");
            // Strings are compared by value, so assigning the same text raises no notification.
            SetValue(nameof(Name), value != _name, value, ref _name);
         }
      }

      /// <summary>
      /// The description can be <see langword="null" /> or empty.
      /// </summary>
      public string Description
      {
         get
         {
            return _description;
         }
         set
         {
            // The description has no validation, and null or empty are allowed.
            SetValue(nameof(Description), value != _description, value, ref _description);
         }
      }

      /// <summary>
      /// Returns a collection of settable properties.
      /// </summary>
      public virtual IEnumerable<IProperty> AvailableProperties
      {
         get
         {
            // These are yielded lazily; subclasses that override this should include these two if
            // they keep them.
            yield return NameProperty;
            yield return DescriptionProperty;
         }
      }

      /// <summary>
      /// Returns the <see cref="Name"/>.
      /// </summary>
      public override string ToString()
      {
         // Returns null for an instance built by the serializer before its Name is filled.
         return this.Name;
      }

      /// <summary>
      /// Serialize objct properties.
      /// </summary>
      /// <param name="data">Stores the object properties</param>
      public virtual void Serialize(ISerializationData data)
      {
         data.AddReferenceType(_name, "Name");
         data.AddReferenceType(_description, "Description");
      }

      /// <summary>
      /// Compares current object with other object for ordering purpose
      /// </summary>
      /// <param name="obj"></param>
      /// <returns>A value that is 0 if the obj object equals this object, 
      /// a value &lt; 0 if this object is less than the obj object, otherwise a value &gt; 0</returns>
      public int CompareTo(object obj)
      {
         var other = obj as INameDescription;

         // A null argument or one of another type throws, unlike IComparable's usual convention of
         // null sorting first.
         if (TypeHelper.IsNull(other))
         {
            throw new ArgumentException("Obj in't of Type INameDescription");
         }

         // Uses culture-sensitive string comparison; a null Name on this instance throws
         // NullReferenceException.
         return this.Name.CompareTo(other.Name);
      }

      /// <summary>
      /// Activator for the NameDescription class, to be used by the Serializer.
      /// </summary>
      public class Activator : IObjectActivator
      {
         /// <summary>
         /// Always returns true.
         /// </summary>
         public bool CanFillProperties
         {
            get
            {
               return true;
            }
         }
         /// <summary>
         /// Creates an <see cref="NameDescription"/>.
         /// </summary>
         public virtual object CreateObject(IDeserializationData data)
         {
            // Uses the protected constructor so Name's validation is skipped until FillProperties
            // runs.
            return new NameDescription();
         }
         /// <summary>
         /// Initializes the name/description using the data passed in.
         /// </summary>
         public virtual void FillProperties(IDeserializationData data, object item)
         {
            (item as NameDescription)._name = data.GetPropertyValue("Name") as string;
            (item as NameDescription)._description = data.GetPropertyValue("Description") as string;
         }
      }
   }
}
