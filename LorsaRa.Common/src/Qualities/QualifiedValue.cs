namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This class provides read access to a qualified value, i.e. a value augmented with it's base quality.</summary>
   public class QualifiedValue<T> : QualifiedValueWritable<T, T>
   {
      /// <summary>
      /// Constructor.</summary>
      /// <param name="value">The value.</param>
      /// <param name="quality">The base quality of the qualified value.</param>
      public QualifiedValue(T value, IQuality<T> quality)
         : base(value, quality)
      { }

      /// <summary>
      /// Range checks are delegated to the containment of the current quality.
      /// </summary>
      protected override void DoValidate(T value)
      {
         this.Quality.Validate(value);
      }

      /// <summary>
      /// inPlace is ignored here, and the result is always produced by the converter from the
      /// current value and quality.
      /// </summary>
      protected override T Convert(IQuality<T> target, IConverter<T> converter, bool inPlace)
      {
         return converter.Convert(this.Value, this.Quality, target);
      }
   }
}
