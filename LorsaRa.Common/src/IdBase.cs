namespace LorsaRa.Common
{
   using System;
   using System.Collections.Generic;
   using LorsaRa.Common.MVVM;

   /// <summary>
   /// Id base class that implements <see cref="IId{T}"/> interface, and <see cref="IEquatable{IId}"/>
   /// </summary>
   /// <typeparam name="T">Type of the unique identifier, should be of value type or of <see cref="System.String"/> type.</typeparam>
   public abstract class IdBase<T> : IId<T>, IEquatable<IId<T>>
   {
      /// <summary>
      /// Gets unique identifier.
      /// </summary>
      protected abstract T GetId();

      /// <summary>
      /// Gets unique identifier.
      /// </summary>
      public T Id
      {
         get
         {
            // Every read goes through GetId, so a derived class can compute the id instead of
            // storing it.
            return GetId();
         }
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      /// <param name="id1"> first operand </param>
      /// <param name="id2"> second operand </param>
      public static bool operator ==(IdBase<T> id1, IId<T> id2)
      {
         // The null checks go through TypeHelper so that the overloaded == is not called on itself
         // recursively.
         var id1Null = TypeHelper.IsNull<IdBase<T>>(id1);
         var id2Null = TypeHelper.IsNull<IId<T>>(id2);

         if (id1Null && id2Null) // both are null
         {
            return true;
         }

         // When both operands are the same reference, the ids are not compared.
         if (Object.ReferenceEquals(id1, id2))
         {
            return true;
         }

         if (id1Null || id2Null)
         {
            return false;
         }

         // Different instances count as equal when their Id values are equal, even if their
         // concrete types differ.
         return EqualityComparer<T>.Default.Equals(id1.Id, id2.Id);
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are not equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      /// <param name="id1"> first operand </param>
      /// <param name="id2"> second operand </param>
      public static bool operator !=(IdBase<T> id1, IId<T> id2)
      {
         return !(id1 == id2);
      }

      /// <summary>
      /// Returns a string with the unique identifier.
      /// </summary>
      public override string ToString()
      {
         return String.Format("{0}", Id);
      }

      /// <summary>
      /// <see cref="bool.True"/> if the unique identifiers are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      public bool Equals(IId<T> other)
      {
         // This comparison against null uses the IdBase operator overload because the static type
         // is IId<T>.
         if (other == null)
         {
            return false;
         }

         if (Object.ReferenceEquals(this, other))
         {
            return true;
         }

         return EqualityComparer<T>.Default.Equals(Id, other.Id);
      }

      /// <summary>
      /// <see cref="bool.True"/> if the values are equal; otherwise, <see cref="bool.False"/>.
      /// </summary>
      public override bool Equals(object obj)
      {
         return Equals(obj as IId<T>);
      }

      /// <summary>
      /// Gets the HashCode of the unique identifier.
      /// </summary>
      public override int GetHashCode()
      {
         var id = Id;

         // A null id hashes to 0, which keeps GetHashCode consistent with Equals for two empty
         // string ids.
         if (id == null)
         {
            return 0;
         }

         return id.GetHashCode();
      }
   }
}
