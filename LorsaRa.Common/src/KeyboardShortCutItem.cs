using System;

namespace LorsaRa.Common
{
   using LorsaRa.Common.MVVM;
   using LorsaRa.Common.XML;
   using System;

   /// <summary>
   /// Contains information about the command name and shortcut
   /// </summary>
   [System.Diagnostics.DebuggerDisplay("{CommandName}:{ShortCut}")]
   public class KeyboardShortCutItem : ICloneable, ISerializable, IEquatable<KeyboardShortCutItem>
   {
      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="commandName">command name</param>
      /// <param name="commandText">command text</param>
      /// <param name="group">command group</param>
      /// <param name="shortCut">command short cut</param>
      public KeyboardShortCutItem(string commandName, string commandText, string group, string shortCut = null)
      {
         // Only CommandName and ShortCut are fixed after construction; Group and CommandText can
         // be changed later.
         CommandName = commandName;
         CommandText = commandText;
         ShortCut = shortCut;
         Group = group;
      }

      /// <summary>
      /// Gets or sets the command group. May be any user defined string.
      /// </summary>
      public string Group { get; set; }
      /// <summary>
      /// Get the command name
      /// </summary>
      public string CommandName { get; }
      /// <summary>
      /// Gets or sets the command text
      /// </summary>
      public string CommandText { get; set; }
      /// <summary>
      /// Gets the command short cut
      /// </summary>
      public string ShortCut { get; }

      /// <summary>
      /// Clone the object
      /// </summary>
      /// <returns>A clone</returns>
      public object Clone()
      {
         // The clone gets a new instance with the same field values, and the strings are shared.
         return new KeyboardShortCutItem(CommandName, CommandText, Group, ShortCut);
      }

      /// <summary>
      /// Serialize the objects properties.
      /// </summary>
      /// <param name="data">Store to writer.</param>
      public void Serialize(ISerializationData data)
      {
         // Only CommandName and ShortCut are written, so CommandText and Group come back as null
         // after deserialization.
         data.Add(CommandName, nameof(CommandName));
         data.Add(ShortCut, nameof(ShortCut));
      }

      /// <summary>
      /// Gets the hash code of the current instance.
      /// </summary>
      /// <remarks>The .NET framework recommends that you override <see cref="System.Object.GetHashCode"/> method when overriding <see cref="System.Object.Equals(object)"/> method. This returns the hash code of the command name.</remarks>
      public override int GetHashCode()
      {
         // The hash comes from CommandName alone, which matches Equals ignoring the other fields.
         if (CommandName == null)
         {
            return 0;
         }
         return CommandName.GetHashCode();
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      public override bool Equals(object obj)
      {
         var other = obj as KeyboardShortCutItem;
         // Identity rests on CommandName only; two items with different shortcuts but the same
         // command name are equal. A non-matching object gives other as null, which equals only an
         // item whose CommandName is null.
         return (CommandName == other?.CommandName);
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      public bool Equals(KeyboardShortCutItem other)
      {
         return (CommandName == other?.CommandName);
      }
      
      /// <summary>
      /// Activator class for deserialization of <see cref="KeyboardShortCutItem"/> class.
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
         /// Creates an <see cref="KeyboardShortCutItem"/>
         /// </summary>
         /// <param name="data">Serialized data from <see cref="ISerializationData"/></param>
         public object CreateObject(IDeserializationData data)
         {
            // CommandText and Group are not serialized, so they are restored as null.
            return new KeyboardShortCutItem(data.GetPropertyValue<string>(nameof(CommandName), null), null, null, data.GetPropertyValue<string>(nameof(ShortCut), null));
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
