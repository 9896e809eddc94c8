namespace LorsaRa.Common
{
   using LorsaRa.Common.Conditions;
   using LorsaRa.Common.MVVM.Validation;
   using LorsaRa.Common.PropertyDefinitions;
   using LorsaRa.Common.Qualities;
   using System;
   using System.ComponentModel;

   /// <summary>
   /// Helper class containing metadata key objects
   /// </summary>
   public static class Metadata
   {
      /// <summary>
      /// Metadata key for the logical name of a property, or an object.
      /// </summary>
      public static readonly IMetadataKey<string, string> Name = new StringMetadataKey<string>("Name");

      /// <summary>
      /// Metadata key for getting the description of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, string> Description = new StringMetadataKey<string>("Description");

      /// <summary>
      /// Metadata key for getting the Group text of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, object> Group = new StringMetadataKey<object>("Group");

      /// <summary>
      /// Metadata key for getting the row group of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, object> RowGroup = new StringMetadataKey<object>("RowGroup");

      /// <summary>
      /// Metadata key for the quality of a value.
      /// </summary>
      public static readonly IMetadataKey<string, IQuality> Quality = new StringMetadataKey<IQuality>("Quality");

      /// <summary>
      /// Metadata key for the display quality of a value.
      /// </summary>
      public static readonly IMetadataKey<string, IQuality> DisplayQuality = new StringMetadataKey<IQuality>("DisplayQuality");

      /// <summary>
      /// Metadata key for setting the enabled/disabled state of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, bool> IsEnabled = new StringMetadataKey<bool>("IsEnabled", true);

      /// <summary>
      /// Metadata key for setting the read only state of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, bool?> IsReadOnly = new StringMetadataKey<bool?>("IsReadOnly");

      /// <summary>
      /// Metadata key for setting the read only state of a parameters value property.
      /// </summary>
      public static readonly IMetadataKey<string, bool?> IsReadOnlyValue = new StringMetadataKey<bool?>("IsReadOnlyValue");
      
      /// <summary>
      /// Metadata key for setting the read only state of a parameters value property .
      /// </summary>
      public static readonly IMetadataKey<string, bool?> IsReadOnlyValueAccess = new StringMetadataKey<bool?>("IsReadOnlyValueAccess");

      /// <summary>
      /// Metadata key for setting if lists are sortable. Used in ListColumnAttribute
      /// </summary>
      public static readonly IMetadataKey<string, bool> IsSortable = new StringMetadataKey<bool>("IsSortable", true);

      /// <summary>
      /// Get the type safe group text for the given <paramref name="property"/>, <paramref name="owner"/>, <paramref name="context"/> combination.
      /// </summary>
      /// <param name="property">The property</param>
      /// <param name="owner">The owner</param>
      /// <param name="context">The context.</param>
      /// <returns>A group text for the given property / owner / context combination, or null if a group isn't found.</returns>
      public static string GetGroupText(IProperty property, object owner, string context)
      {
         // Group values are typed as object so they can be a plain string or an IValue<string>
         // that is resolved when read.
         object result = Group.GetValue(property.Metadata, owner, context);

         // An IValue<string> is unwrapped first; any other type that is not a string gives null.
         if (result is IValue<string>)
         {
            return (result as IValue<string>).Value;
         }

         return result as string;
      }
      
      /// <summary>
      /// Metadata key for getting the sort path of a Parameter
      /// </summary>
      public static readonly IMetadataKey<string, string> SortPath = new StringMetadataKey<string>("SortPath");
      /// <summary>
      /// Metadata key for getting the short cut text of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, string> Shortcut = new StringMetadataKey<string>("Shortcut");

      /// <summary>
      /// Metadata key for setting the sort direction on a list column attribute
      /// </summary>
      public static readonly IMetadataKey<string, ListSortDirection?> SortDirection = new StringMetadataKey<ListSortDirection?>("SortDirection");

      /// <summary>
      /// Metadata key for getting the property provider
      /// </summary>
      public static readonly IMetadataKey<string, IPropertyProvider> PropertyProvider = new StringMetadataKey<IPropertyProvider>("PropertyProvider");

      /// <summary>
      /// Metadata key for getting the result of an Function
      /// </summary>
      public static readonly IMetadataKey<string, object> Result = new StringMetadataKey<object>("Result");

      /// <summary>
      /// Metadata key for Icon
      /// </summary>
      public static readonly IMetadataKey<string, IUri> IconUri = new StringMetadataKey<IUri>("IconUri");

      /// <summary>
      /// Metadata key for the number format of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, string> NumberFormat = new StringMetadataKey<string>("NumberFormat");
      
      /// <summary>
      /// Metadata key for the input mask of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, string> Mask = new StringMetadataKey<string>("Mask");

      /// <summary>
      /// Gets or sets the value change, when pressing the navigation buttons on a numeric value
      /// </summary>
      public static readonly IMetadataKey<string, double> StepChange = new StringMetadataKey<double>("StepChange", Double.NaN);

      /// <summary>
      /// Metadata key for the value validator of a parameter
      /// </summary>
      public static readonly IMetadataKey<string, IValueValidator> ValueValidator = new StringMetadataKey<IValueValidator>("ValueValidator");
   }

   /// <summary>
   /// Helper class for generic metadata
   /// </summary>
   public static class Metadata<T>
   {
      /// <summary>
      /// Return the <paramref name="name"/> prefixed with the type name
      /// </summary>
      public static string TypedName(string name)
      {
         // Keys are prefixed with the type name so Condition keys for different T do not collide;
         // for example "Int32Condition" for int.
         var type = typeof(T);
         if (type == typeof(object))
         {
            // For object no prefix is added, so the key is just the name, such as "Condition".
            return name;
         }

         return type.Name + name;
      }
      
      /// <summary>
      /// Metadata key for getting the condition of a value type Parameter
      /// </summary>
      public static readonly IMetadataKey<string, ICondition<T>> Condition = new StringMetadataKey<ICondition<T>>(TypedName("Condition"));
   }
}
