/*
 * Identifies a quality by the id of its base context and takes its name and shortcut from that
 * context. Every constructed instance adds itself to a shared static list, and deserialization
 * finds the quality there by its stored id. A quality must therefore already exist before data
 * that refers to it is read, because serialization writes only the id.
 */
namespace LorsaRa.Common.Qualities
{
   using LorsaRa.Common.Contexts;
   using LorsaRa.Common.XML;
   using System;
   using System.Collections.Generic;
   using System.Linq;

   /// <summary>
   /// This class serves as base for defining quality types. It provides the required properties for naming.</summary>
   public class Quality : IdBase<Guid>, IQuality, ISerializable
   {
      /// <summary>
      /// Both constructors append here and nothing shown removes entries, so instances with equal
      /// ids can coexist.
      /// </summary>
      public static readonly List<Quality> AllQualities = new List<Quality>();

      private IContextWithShortcut<Guid> _baseContext;

      /// <summary>
      /// Constructor.</summary>
      /// <param name="baseContext"></param>
      public Quality(IContextWithShortcut<Guid> baseContext)
      {
         this.BaseContext = baseContext;
         Quality.AllQualities.Add(this);
      }

      // Constructor for default constructor.
      protected Quality()
      {
         // Leaves the base context null, so Name, Shortcut and GetId throw until a subclass sets
         // BaseContext.
         Quality.AllQualities.Add(this);
      }

      public virtual string Name { get { return _baseContext.Name; } }

      public virtual string Shortcut { get { return _baseContext.Shortcut; } }

      public override string ToString()
      {
         return string.Format("{0} [{1}]", this.Name, this.Shortcut);
      }

      public void Serialize(ISerializationData data)
      {
         data.AddValueType<Guid>(this.Id, "Id");
      }

      protected IContextWithShortcut<Guid> BaseContext
      {
         get { return _baseContext; }
         set
         {
            this.Validate(value);
            _baseContext = value;
         }
      }
      #region IIdBase<Guid> Members

      protected override Guid GetId()
      {
         return _baseContext.Id;
      }

      #endregion
      protected virtual void Validate(IContextWithShortcut<Guid> baseContext)
      {
         baseContext.ValidateNonNullArgument("baseContext");
         // An empty id is rejected because GetId returns this id and the activator matches
         // qualities by it.
         baseContext.Id.ValidateArgument(Guid.Empty, ComparisonOperators.GreaterThan, "baseContext.Id");
      }

      /// <summary>
      /// This class helps activating the class.</summary>
      public sealed class Activator : IObjectActivator
      {
         public bool CanFillProperties
         {
            get { return false; }
         }

         public object CreateObject(IDeserializationData data)
         {
            Guid id = (Guid)data.GetPropertyValue("Id");
            // First throws InvalidOperationException if no registered quality has this id. When
            // several share it, the earliest registered is returned.
            return Quality.AllQualities.First(q => q.Id == id);
         }

         public void FillProperties(IDeserializationData data, object item)
         {
            throw new NotSupportedException();
         }
      }
   }
}
