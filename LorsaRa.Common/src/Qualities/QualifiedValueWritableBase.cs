namespace LorsaRa.Common.Qualities
{
   using Contexts;
   using System;

   /// <summary>
   /// This class provides read and writeaccess to a qualified value, i.e. a value augmented with it's base quality.</summary>
   /// <typeparam name="T">The values type.</typeparam>
   public abstract class QualifiedValueWritableBase<T> :  ValueWritable<T>, IQualifiedValueWritable<T>
   {
      #region FIELDS
      // This field holds the reference to the quality property.
      private IQuality _quality;
      #endregion FIELDS
      #region Constructors
      /// <summary>
      /// Constructor.</summary>
      /// <param name="value">The value.</param>
      /// <param name="quality">The base quality of the qualified value.</param>
      public QualifiedValueWritableBase(T value, IQuality quality)
         : base(value)
      {
         // Quality must be set before the value is checked, because Validate(T) skips the check
         // while no quality exists.
         this.Quality = quality;
         this.Validate(value);
      }
      #endregion Constructors

      #region Properties
      public IQuality Quality
      {
         get { return _quality; }
         // Changing the quality converts the current value into the new quality. On first
         // assignment there is no old quality, so the value is kept as given.
         set
         {
            this.Validate(value);
            var newValue = this.Value;
            if (this.Quality != null) newValue = ConvertTo(value, true);
            this.SetInternal(newValue, value);
         }
      }
      #endregion Properties

      #region Methods
      /// <summary>
      /// This method determines whether a value could be converted.</summary>
      /// <param name="target">The target quality for the value</param>
      /// <returns>The result of the analysis.</returns>
      public bool CanConvertTo(IQuality target)
      {
         // Throws on a null target before the subclass check runs.
         target.ValidateNonNullArgument("target");
         return DoCanConvertTo(target);
      }

      /// <summary>
      /// This method converts the value to the target quality.</summary>
      /// <param name="target">The target quality</param>
      /// <returns>The new value.</returns>
      public T ConvertTo(IQuality target)
      {
         return this.ConvertTo(target, false);
      }

      /// <summary>
      /// This method sets the value and the quality.</summary>
      /// <param name="value">The value.</param>
      /// <param name="quality">The quality.</param>
      public void Set(T value, IQuality quality)
      {
         // Unlike the Quality setter, the value is taken as already expressed in the new quality;
         // only convertibility is required.
         this.Validate(quality);
         if (!this.DoCanConvertTo(quality)) this.ThrowConversionNotSupported(quality);
         this.SetInternal(value, quality);
      }

      public override string ToString()
      {
         return string.Format("{0} {1}", this.Value, this.Quality.Shortcut);
      }

      /// <summary>
      /// This method does the actual validation.</summary>
      /// <param name="value">The value.</param>
      protected sealed override void Validate(T value)
      {
         // Without a quality there is no containment to check against, so values set during
         // construction are accepted here.
         if (this.Quality != null) this.DoValidate(value);
      }

      /// <summary>
      /// This method does the actual validation.</summary>
      /// <param name="quality">The quality.</param>
      protected virtual void Validate(IQuality quality)
      {
         quality.ValidateNonNullArgument("Quality");
      }

      /// <summary>
      /// This method does the actual conversion determination.</summary>
      /// <param name="target">The target quality for the value</param>
      /// <returns>Whether the conversion is possible</returns>
      protected abstract bool DoCanConvertTo(IQuality target);

      /// <summary>
      /// This method does the actual conversion determination.</summary>
      /// <param name="target">The target quality for the value</param>
      /// <returns>The new value</returns>
      protected abstract T DoConvertTo(IQuality target, bool inPlace);

      /// <summary>
      /// This method does the actual validation.</summary>
      /// <param name="value">The value.</param>
      protected abstract void DoValidate(T value);

      /// <summary>
      /// This method converts the value to the target quality.</summary>
      /// <param name="target">The target quality</param>
      /// <param name="inPlace">Determines whether the value should be converted in place or whether a new object should be returned.</param>
      /// <returns>The new value.</returns>
      protected virtual T ConvertTo(IQuality target, bool inPlace)
      {
         if (!this.CanConvertTo(target)) ThrowConversionNotSupported(target);
         return DoConvertTo(target, inPlace);
      }

      /// <summary>
      /// The new quality is installed only while the value is stored, so that validation uses the
      /// new quality. The old one is then restored so that the quality change itself goes through
      /// SetValue with the previous value.
      /// </summary>
      private void SetInternal(T value, IQuality quality)
      {
         var oldQ = _quality;
         _quality = quality;
         try
         {
            // The value is only updated in place when the quality does not change.
            this.SetValue(value, quality.Equals(oldQ));
         }
         finally
         {
            _quality = oldQ;
         }
         this.SetValue<IQuality>("Quality", quality, _quality, v => _quality = v, true);
      }

      private void SetValue(T value, bool inPlace)
      {
         // A mutable value is validated and updated through SetFrom instead of replacing Value.
         if (inPlace && value is IMutable && this.Value is IMutable)
         {
            this.Validate(value);
            (this.Value as IMutable).SetFrom(value);
         }
         else this.Value = value;
      }

      private void ThrowConversionNotSupported(IQuality target)
      {
         throw new ArgumentException(
            string.Format("Conversion of {0} to {1} is not supported.", this.Quality, target),
            "target");
      }
      #endregion Methods
   }
}
