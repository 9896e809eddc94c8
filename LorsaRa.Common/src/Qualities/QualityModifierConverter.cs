using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This base class serves as base for converters that can convert between modifier qualities.</summary>
   /// <typeparam name="M">Type of the modifier.</typeparam>
   public abstract class QualityModifierConverter<M, V> : QualityModifierConverterBase<M, V>
      where M : class, IQualityModifier<V>
   {
      #region MEMBERS

      /// <summary>
      /// This method converts a value using the version information from source and target.</summary>
      /// <param name="value">The value to convert.</param>
      /// <param name="sources">The source qualities.</param>
      /// <param name="targets">The target qualities.</param>
      /// <param name="sourceModifier">The modifier of the source quality.</param>
      /// <param name="targetModifier">The modifier of the target version.</param>
      /// <returns></returns>
      protected abstract V Convert(V value, IList<IQuality<V>> sources, IList<IQuality<V>> targets, M sourceModifier, M targetModifier);

      protected override bool CanConvert(IQuality<V> source, IQuality<V> target, M sourceModifier, M targetModifier)
      {
         // Both qualities must be modifiers here, although the base class lets one of them be
         // null.
         if (sourceModifier == null || targetModifier == null) return false;
         var sources = sourceModifier.Qualities.ToArray();
         var targets = targetModifier.Qualities.ToArray();
         // Qualities are paired by index, so targets needs exactly as many entries as sources to
         // avoid an IndexOutOfRangeException and unchecked qualities.
         if (sources.Length != targets.Length) return false;
         for (int i = sources.Length - 1; i >= 0; i--)
         {
            // The parameters are reused as loop variables for each pair.
            source = sources[i];
            target = targets[i];
            if (!ConverterProvider<V>.Instance.CanConvert(source, target)) return false;
         }

         return true;
      }

      protected override V Convert(V value, IQuality<V> source, IQuality<V> target, M sourceModifier, M targetModifier)
      {
         var sources = sourceModifier.Qualities.ToArray();
         var targets = targetModifier.Qualities.ToArray();
         return this.Convert(value, sources, targets, sourceModifier, targetModifier);
      }
      #endregion MEMBERS
   }
}
