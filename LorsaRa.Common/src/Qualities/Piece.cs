using LorsaRa.Common.Contexts;
using LorsaRa.Common.Properties;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This class models the piece quality, i.e. if the value is just an amount of object.</summary>
   public class Piece : IdBase<Guid>, IQuality, ISerializable
   {
      /// <summary>
      /// The singleton instance</summary>
      public static readonly Piece Instance = new Piece();

      /// <summary>
      /// Fixed id, so the piece quality keeps the same identity everywhere, including after
      /// deserialization.
      /// </summary>
      private static Guid s_id = new Guid("DF5E9384-CC55-4386-B3B3-9D59DFF477F0");

      /// <summary>
      /// The constructor is private so that Instance stays the only piece object.
      /// </summary>
      private Piece()
      {
      }

      public string Name { get { return Resources.Piece_Name; } }

      public string Shortcut { get { return Resources.Piece_Shortcut; } }

      public string Description { get { return null; } }

      public override string ToString()
      {
         return string.Format("{0} [{1}]", this.Name, this.Shortcut);
      }

      /// <summary>
      /// Nothing is written, because the activator always returns the singleton and needs no state.
      /// </summary>
      public void Serialize(ISerializationData data)
      { }

      protected override Guid GetId()
      {
         return s_id;
      }

      /// <summary>
      /// This class helps activating the class.</summary>
      public class Activator : IObjectActivator
      {
         public bool CanFillProperties
         {
            get { return false; }
         }

         public object CreateObject(IDeserializationData data)
         {
            return Piece.Instance;
         }

         public void FillProperties(IDeserializationData data, object item)
         {
            // CanFillProperties is false, so filling is not part of restoring this type.
            throw new NotSupportedException();
         }
      }
   }
}
