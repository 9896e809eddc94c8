using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This class models the multiplication of one or more quality values.</summary>
   public class Multiplier<T> : QualityValueModifier<T>, IMultiplier<T>
   {
      /// <summary>
      /// Fixed id that is mixed into the id of every derived multiplier quality. The same base
      /// contexts and value therefore always give the same id.
      /// </summary>
      private static System.Guid s_id = new System.Guid("{F85EC513-BFA9-451F-BD2B-3B6A8F75265F}");

      /// <summary>
      /// Constructor</summary>
      /// <param name="baseContext">The base context, which holds the name, shortcut and description</param>
      /// <param name="quality">The base quality, for which this multiplier is defined</param>
      /// <param name="value">The actual value of the multiplier</param>
      /// <param name="defaultValue">The default value</param>
      /// <param name="containment">The containment that defines the allowed values</param>
      public Multiplier(
         IQuality<T> quality,
         IValueContext<T> value,
         T defaultValue, IContainment<T> containment,
         IContextWithShortcut<Guid> baseContext = null)
         : base(quality, value, defaultValue, containment, quality.Context, baseContext)
      {
      }

      /// <summary>
      /// Secondary constructor, e.g. for serialization - does not initialize the instance!</summary>
      protected Multiplier(
         T defaultValue, IContainment<T> containment)
         : base(defaultValue, containment)
      {
      }

      /// <summary>
      /// A multiplier keeps the base quality's context, which the constructor passes on as
      /// quality.Context, so the result stays within that context.
      /// </summary>
      public override bool ChangesContext
      {
         get { return false; }
      }

      protected override System.Guid ContextId
      {
         get { return s_id; }
      }

      protected override string ValueNameFormat
      {
         // Placeholder 0 is the value's name and 1 is the context's name. For example, "1000" and
         // "metre" give "1000 ∙ metre".
         get { return "{0} ∙ {1}"; }
      }

      /// <summary>
      /// This method returns the concatenated shortkuts.</summary>
      /// <returns>The concatenated shortcuts.</returns>
      /// <param name="context">The context whose shortcut should be appended after the value's shortcut.</param>
      protected override string GetShortcut(IContextWithShortcut<Guid> context)
      {
         // The shortcuts are joined without a separator. For example, "k" and "m" give "km".
         return Value.Shortcut + context.Shortcut;
      }

      #region SUBTYPES
      /// <summary>
      /// This class helps converting between multipliers using the base context.</summary>
      public abstract class Converter : SingleQualityModifierConverter<Multiplier<T>, T>
      {
         #region MEMBERS
         /// <summary>
         /// This method converts the value.</summary>
         /// <param name="modifier">The source modifier.</param>
         /// <param name="value">The value that should be converterd.</param>
         /// <param name="direct">Indicates whether a direct conversion or an overall conversion is intended.</param>
         /// <returns>A converted value.</returns>
         protected override T Convert(Multiplier<T> modifier, T value, bool direct)
         {
            // A direct conversion divides by the multiplier value and an overall one multiplies by
            // it. With a value of 1000, 5000 becomes 5 directly, and 5 becomes 5000 overall.
            if (direct) value = this.Divide(value, modifier.Value.Value);
            else value = this.Multiply(value, modifier.Value.Value);
            return value;
         }
         #endregion MEMBERS
      }
      #endregion SUBTYPES
   }
}
