using LorsaRa.Common.Collections;
using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This class models a quality based modifier that requires a value.</summary>
   public abstract class QualityValueModifier<T> : SingleQualityModifier<T>
   {
      #region FIELDS
      // This field holds the reference to the member property value for the value
      private IValueContext<T> _value;
      #endregion FIELDS
      #region - constructors -
      /// <summary>
      /// Constructor.</summary>
      /// <param name="baseContext">The base context, which holds the name, shortcut and description</param>
      /// <param name="quality">The base quality, for which this multiplier is defined</param>
      /// <param name="context">The context, for which this multiplier is defined</param>
      /// <param name="value">The actual value of the multiplier</param>
      /// <param name="defaultValue">The default value</param>
      /// <param name="containment">The containment that defines the allowed values</param>
      public QualityValueModifier(
         IQuality<T> quality,
         IValueContext<T> value,
         T defaultValue, IContainment<T> containment,
         IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null)
         : base(quality, defaultValue, containment, context, baseContext)
      {
         // The Value setter rejects null.
         this.Value = value;
      }

      /// <summary>
      /// Secondary constructor, e.g. for serialization - does not inintialize Value!</summary>
      protected QualityValueModifier(
         T defaultValue, IContainment<T> containment)
         : base(defaultValue, containment)
      {
      }
      #endregion

      #region PROPERTIES
      /// <summary>
      /// Gets the value of this modifier.</summary>
      public IValueContext<T> Value
      {
         get { return _value; }
         private set
         {
            value.ValidateNonNullArgument("ValueContext");
            _value = value;
         }
      }
      #endregion PROPERTIES

      #region - overriding  -

      public override Guid GetId(IEnumerable<IContextWithShortcut<Guid>> contexts)
      {
         // The value's id is added, so the same quality with different values gives distinct ids.
         return base.GetId(contexts).Add(Value.Id);
      }

      protected abstract string ValueNameFormat { get; }

      protected override string GetName(IContextWithShortcut<Guid> context)
      {
         // The meaning of the two placeholders is set by each subclass's ValueNameFormat.
         return string.Format(ValueNameFormat, Value.Name, context.Name);
      }
      #endregion
   }
}
