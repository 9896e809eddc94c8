namespace LorsaRa.Common
{
   using System;
   using System.Threading;

   /// <summary>
   /// A Lazy value.
   /// </summary>
   public class LazyValue<T> : Lazy<T>, IValue<T>
   {
      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="valueFactory">Value factory method</param>
      public LazyValue(Func<T> valueFactory)
         : base(valueFactory)
      {
      }

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="valueFactory">Value factory method</param>
      /// <param name="isThreadSafe">Is the value thread safe?</param>
      public LazyValue(Func<T> valueFactory, bool isThreadSafe)
         : base(valueFactory, isThreadSafe)
      {
      }

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="valueFactory">Value factory method</param>
      /// <param name="mode">Thread mode</param>
      public LazyValue(Func<T> valueFactory, LazyThreadSafetyMode mode)
         : base(valueFactory, mode)
      {
      }

      /// <summary>
      /// Get value. If value doesn't exists use the default parameter.
      /// </summary>
      /// <param name="defaultValue">Default value</param>
      public T GetValue(T defaultValue)
      {
         // The default value is never used; reading Value always runs the factory, and an
         // exception from the factory propagates.
         return Value;
      }

      /// <summary>
      /// This explicit implementation maps IValue&lt;T&gt;.Value onto Lazy&lt;T&gt;.Value, so the
      /// same factory result is returned.
      /// </summary>
      T IValue<T>.Value
      {
         get
         {
            return Value;
         }
      }
   }
}
