namespace LorsaRa.Common.Qualities
{
   using Collections;
   using Contexts;
   using System;
   using System.Linq;
   using System.Text;

   /// <summary>
   /// This base class serves as base for converters that can convert between modifier qualities.</summary>
   /// <typeparam name="M">Type of the modifier.</typeparam>
   public abstract class QualityModifierConverterBase<M, V> : SameContextConverter<V>
      where M : class, IQualityModifier<V>
   {
      /// <summary>
      /// This value represents the unit value in the value domain.</summary>
      protected static V s_one = TypeHelper.ConvertTo<V>(1.0, null);

      #region MEMBERS
      /// <summary>
      /// This method determines wether a quality is supported.</summary>
      /// <param name="source">The source quality.</param>
      /// <param name="target">The target quality.</param>
      /// <returns>Wether the quality is supported.</returns>
      protected abstract bool CanConvert(IQuality<V> source, IQuality<V> target, M sourceModifier, M targetModifier);

      /// <summary>
      /// This method converts a value using the version information from source and target.</summary>
      /// <param name="value">The value to convert.</param>
      /// <param name="source">The source quality.</param>
      /// <param name="target">The target quality.</param>
      /// <param name="sourceModifier">The modifier of the source quality.</param>
      /// <param name="targetModifier">The modifier of the target version.</param>
      /// <returns></returns>
      protected abstract V Convert(V value, IQuality<V> source, IQuality<V> target, M sourceModifier, M targetModifier);

      /// <summary>
      /// Creates a converter object to be cached.</summary>
      /// <param name="source">The source quality.</param>
      /// <param name="target">The target quality.</param>
      /// <param name="multiplier">The virtual conversion multiplier.</param>
      /// <returns></returns>
      protected abstract IConverter<V> CreateConverter(IQuality source, IQuality target, V multiplier);

      protected abstract V Divide(V v1, V v2);

      /// <summary>
      /// This method defines the conversion rules.</summary>
      /// <param name="source">The source quality.</param>
      /// <param name="target">The target quality.</param>
      /// <returns>Whether the quality could be converted.</returns>
      protected override bool DoCanConvert(IQuality<V> source, IQuality<V> target)
      {
         if (!base.DoCanConvert(source, target)) return false;
         M sourceModifier = source as M;
         M targetModifier = target as M;
         // At least one side must be a modifier of type M.
         if (sourceModifier == null && targetModifier == null) return false;
         return this.CanConvert(source, target, sourceModifier, targetModifier);
      }

      /// <summary>
      /// This method converts a value using the version information from source and target.</summary>
      /// <param name="value">The value to convert.</param>
      /// <param name="source">The source quality.</param>
      /// <param name="target">The target quality.</param>
      /// <returns>The converted value.</returns>
      protected override V DoConvert(V value, IQuality<V> source, IQuality<V> target)
      {
         var sourceModifier = source as M;
         var targetModifier = target as M;

         V res = this.Convert(value, source, target, sourceModifier, targetModifier);

         // The ratio res/value is cached as a factor. For example, 5 converted to 5000 gives 1000.
         // A zero value depends on how Divide handles zero.
         var multiplier = Divide(res, value);
         IConverter<V> converter = this.CreateConverter(source, target, multiplier);
         if (converter != null)
         {
            // The new converter is registered for this pair only when CreateConverter returns one;
            // later conversions then use it through the provider.
            ConverterProvider<V>.Instance.Register(source, target, converter);
         }
         return res;
      }

      /// <summary>
      /// This method converts the value without the modifier.</summary>
      /// <param name="value">The value to convert.</param>
      /// <param name="source">The source quality.</param>
      /// <param name="target">The target quality.</param>
      /// <returns>A converted value.</returns>
      protected virtual V ConvertUnmodified(V value, IQuality source, IQuality target)
      {
         return ConverterProvider<V>.Instance.Convert(value, source, target);
      }

      protected virtual V Multiply(V v1, V v2)
      {
         // Computes v1 × v2 as v1 / (1 / v2). For example, 3 and 4 give 3 / 0.25 = 12. Because of
         // the reciprocal, v2 must not be zero.
         return Divide(v1, Divide(s_one, v2));
      }
      #endregion MEMBERS
   }
}
