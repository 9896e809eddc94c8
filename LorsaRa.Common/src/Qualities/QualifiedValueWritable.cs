using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This class provides read access to a qualified value, i.e. a value augmented with it's base quality.</summary>
   /// <typeparam name="V">The values type.</typeparam>
   /// <typeparam name="Q">The type of the quality.</typeparam>
   public abstract class QualifiedValueWritable<V, Q> : QualifiedValueWritableBase<V>
   {
      #region Constructors
      /// <summary>
      /// Constructor.</summary>
      /// <param name="value">The value.</param>
      /// <param name="quality">The base quality of the qualified value.</param>
      public QualifiedValueWritable(V value, IQuality<Q> quality)
         : base(value, quality)
      { }
      #endregion Constructors

      #region Properties
      /// <summary>
      /// Gets or sets the quality of the value.</summary>
      public new IQuality<Q> Quality
      {
         // Validate only lets an IQuality<Q> be stored, so this cast yields null only while no
         // quality is set.
         get { return base.Quality as IQuality<Q>; }
         set { base.Quality = value; }
      }
      #endregion Properties

      #region Methods
      protected override void Validate(IQuality quality)
      {
         // Tightens the base null check by also requiring the quality to be an IQuality<Q>.
         quality.ValidateArgument<IQuality<Q>>("Quality", true);
      }

      protected override bool DoCanConvertTo(IQuality target)
      {
         // The type check comes first, so the provider is only asked about qualities of the same
         // value type.
         return target is IQuality<Q> && ConverterProvider<Q>.Instance.CanConvert(this.Quality, target);
      }

      protected override V ConvertTo(IQuality target, bool inPlace)
      {
         var newQuality = target as IQuality<Q>;
         // Every conversion goes through the provider's converter; DoConvertTo is never reached
         // from here.
         var converter = ConverterProvider<Q>.Instance.Get(this.Quality, target, true);
         return this.Convert(newQuality, converter, inPlace);
      }

      /// <summary>
      /// ConvertTo is overridden above without calling this method.
      /// </summary>
      protected override V DoConvertTo(IQuality target, bool inPlace)
      {
         throw new System.NotSupportedException();
      }

      /// <summary>
      /// This method does the actual value conversion.</summary>
      /// <param name="target">The target quality</param>
      /// <param name="converter">The quality value converter</param>
      /// <param name="inPlace">Determines whether the conversion is done in place or not</param>
      /// <returns>A new value.</returns>
      protected abstract V Convert(IQuality<Q> target, IConverter<Q> converter, bool inPlace);


      #endregion Methods
   }
}
