namespace LorsaRa.Common
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;

   /// <summary>
   /// Retrieve and store metadata with a single key.
   /// </summary>
   /// <remarks>Use <see cref="IMetadataKey{TKey, TValue}"/> to access metadata with typesafety for a given key.</remarks>
   public class MetadataCollection : ICloneable
   {
      /// <summary>
      /// Class constructor
      /// </summary>
      public MetadataCollection()
      {
         // A list is used instead of a dictionary because one key may hold several entries that
         // differ by owner type and context.
         _values = new List<MetadataItem>();
      }

      private List<MetadataItem> _values;

      /// <summary>
      /// Gets or sets the value of metadata with the passed in key
      /// </summary>
      /// <param name="key">Key of the value to get.</param>
      /// <returns>Value of the metadata if it exists; otherwise, <see langword="null" />.</returns>
      public object this[string key]
      {
         get
         {
            // The indexer reads and writes only the entry with no owner and no context.
            return GetValue(null, null, key);
         }
         set
         {
            SetValue(null, null, key, value);
         }
      }

      /// <summary>
      /// Return if the key exits in the collection
      /// </summary>
      /// <param name="key">Key of the metadata</param>
      /// <returns><see langword="true"/> if the key exits; otherwise <see langword="false"/>.</returns>
      public bool ContainsKey(string key)
      {
         // Only entries without an owner and context count here, so a key set only for a specific
         // owner reports false.
         return _values.Any(i => i.OwnerType == null && i.Context == null && string.Equals(i.Key, key));
      }

      /// <summary>
      /// Return the value for the given <paramref name="key"/> if it exits in the collection.
      /// </summary>
      /// <param name="key">Key of the metadata</param>
      /// <returns>Value if the key exits; otherwise <see langword="null"/>.</returns>
      /// <remarks>If there are value(s) matching both the context and ownerType given, one of those will returned.
      /// Otherwise if there is a value matching either the context or ownerType given that value is returned. 
      /// Otherwise if there is a value that has no context specified and an ownerType matching the ownerType of the passed in 
      /// key is returned. Otherwise if there is a value that has no ownerType specified and a context matching the context of 
      /// the passed in key is returned. If still no value is found a value that has no context, nor ownerType set is returned.</remarks>
      public object GetValue(string key)
      {
         return GetValue(null, null, key);
      }

      /// <summary>
      /// Return the value for the given <paramref name="key"/> if it exits in the collection.
      /// </summary>
      /// <param name="ownerType">Owner type using the value.</param>
      /// <param name="context">The context of the value</param>
      /// <param name="key">Key of the metadata</param>
      /// <returns>Value if the key exits, context/ownerType combo exits; otherwise <see langword="null"/>.</returns>
      /// <remarks>If there are value(s) matching both the context and ownerType given, one of those will returned.
      /// Otherwise if there is a value matching either the context or ownerType given that value is returned. 
      /// Otherwise if there is a value that has no context specified and an ownerType matching the ownerType of the passed in 
      /// key is returned. Otherwise if there is a value that has no ownerType specified and a context matching the context of 
      /// the passed in key is returned. If still no value is found a value that has no context, nor ownerType set is returned.</remarks>
      public object GetValue(Type ownerType, string context, string key)
      {
         MetadataItem result = null;


         // An empty context is treated as null for lookups only; SetValue stores "" and null as
         // different contexts.
         if (context != null && context.Length == 0)
         {
            //Make sure that context empty equals context null.
            context = null;
         }

         bool matchedContext = false;
         bool matchedOwner = false;
         //find best matching metadata value
         foreach (MetadataItem item in _values)
         {
            if (string.Equals(item.Key, key) == false)
            {
               //Key doesn't match continue to next item
               continue;
            }

            // An item whose context differs is kept only if it has no context and no exact context
            // match has been seen yet.
            bool contextMatches = string.Equals(item.Context, context);
            if (contextMatches == false)
            {
               // Once an exact context match is found, later generic entries can no longer replace
               // the result.
               if (matchedContext)
                  continue;
               if (string.IsNullOrEmpty(item.Context) == false)
                  continue;
            }

            // Owner matching works the same way; a null owner type acts as the fallback for any
            // owner.
            if (item.OwnerType != ownerType)
            {
               if (matchedOwner)
                  continue;
               if (item.OwnerType != null)
                  continue;
            }
            else
            {
               matchedOwner = true;
            }

            if (contextMatches)
            {
               matchedContext = true;
            }

            // Later candidates overwrite earlier ones, so among equally good matches the most
            // recently added entry wins.
            result = item;

            // The loop stops at the first item that matches both context and owner exactly.
            if (matchedContext && matchedOwner)
            {
               break;
            }
         }

         if (result != null)
         {
            return result.Value;
         }

         return null;
      }

      /// <summary>
      /// Remove all entries
      /// </summary>
      public void Clear()
      {
         _values.Clear();
      }

      /// <summary>
      /// Sets the <paramref name="value"/> with given <paramref name="key"/> in the collection.
      /// </summary>
      /// <param name="ownerType">Owner type using the value.</param>
      /// <param name="context">The context of the value</param>
      /// <param name="key">Key of the value.</param>
      /// <param name="value">the value</param>
      public void SetValue(Type ownerType, string context, string key, object value)
      {
         int indexToRemove = -1;

         for (int i = 0; i < _values.Count; i++)
         {
            MetadataItem item = _values[i];
            // Context here is compared as given, without turning "" into null, unlike in GetValue.
            if (item.OwnerType == ownerType && string.Equals(item.Context, context) && string.Equals(item.Key, key))
            {
               indexToRemove = i;
               //No need to keep checking. We found metadata with matching context, type and key. Overwrite it with new value.
               break;
            }
         }

         if (indexToRemove >= 0)
         {
            // The entry is removed and added again, so an overwritten entry moves to the end of
            // the list.
            _values.RemoveAt(indexToRemove);
         }

         _values.Add(new MetadataItem(ownerType, context, key, value));
      }

      /// <summary>
      /// Creates a shallow clone.
      /// </summary>
      public MetadataCollection Clone()
      {
         // Gives the clone its own list so that adding or removing entries does not affect the
         // original; the MetadataItem objects are shared.
         var result = MemberwiseClone() as MetadataCollection;

         result._values = new List<MetadataItem>(_values.Count);
         result._values.AddRange(_values);

         return result;
      }

      /// <summary>
      /// Copy all entries to the target collection
      /// </summary>
      /// <param name="target"></param>
      public void CopyTo(MetadataCollection target)
      {
         foreach (var metadata in _values)
         {
            // Entries are appended without removing matching ones, so the target can hold
            // duplicates; GetValue then prefers the later ones.
            target._values.Add(metadata);
         }
      }

      /// <summary>
      /// Returns all entries with the given key
      /// </summary>
      /// <param name="key">Key</param>
      public MetadataItem[] GetItemsForKey(string key)
      {
         return _values.Where(i => i.Key == key).ToArray();
      }

      /// <summary>
      /// Remove all entries with the given key
      /// </summary>
      /// <param name="key">Key</param>
      /// <returns><see langword="true"/> if the values where removed <see langword="false"/> otherwise.</returns>
      public bool RemoveItemsForKey(string key)
      {
         bool result = false;
         // The loop runs backwards so that RemoveAt does not shift indexes that have not been
         // visited yet.
         for (int i = _values.Count - 1; i >= 0; i--)
         {
            if (_values[i].Key == key)
            {
               _values.RemoveAt(i);
               result = true;
            }
         }
         return result;
      }
      
      object ICloneable.Clone()
      {
         return Clone();
      }

      [DebuggerDisplay("Key: {Key} Context: {Context} OwnerType:{OwnerType} Value: {Value}")]
      public class MetadataItem
      {
         public MetadataItem(Type ownerType, string context, string key, object value)
         {
            OwnerType = ownerType;
            Context = context;
            Key = key;
            Value = value;
         }

         public Type OwnerType
         {
            get;
            private set;
         }

         public string Context
         {
            get;
            private set;
         }

         public string Key
         {
            get;
            private set;
         }

         public object Value
         {
            get;
            private set;
         }
      }
   }
}
