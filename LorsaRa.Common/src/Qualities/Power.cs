using LorsaRa.Common.Containments;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.Properties;
using LorsaRa.Common.XML;
using System;
using System.Linq;

namespace LorsaRa.Common.Qualities
{
   /// <summary>
   /// This class models raising a quality value by a value.</summary>
   public class Power<T> : QualityValueModifier<T>
   {
      /// <summary>
      /// Fixed id that is mixed into the id of every derived power quality.
      /// </summary>
      private static System.Guid s_id = new System.Guid("{0CABC5E3-9D23-40FA-988E-B7FEF33F6CCE}");

      /// <summary>
      /// Constructor</summary>
      /// <param name="baseContext">The base context, which holds the name, shortcut and description</param>
      /// <param name="quality">The base quality, for which this multiplier is defined</param>
      /// <param name="value">The actual value of the multiplier</param>
      /// <param name="defaultValue">The default value</param>
      /// <param name="containment">The containment that defines the allowed values</param>
      /// <param name="context">The context</param>
      public Power(
         IQuality<T> quality,
         IValueContext<T> value,
         T defaultValue, IContainment<T> containment,
         IContextWithShortcut<Guid> context = null, IContextWithShortcut<Guid> baseContext = null)
         : base(quality, value, defaultValue, containment, context, baseContext)
      {
      }

      /// <summary>
      /// Secondary constructor, e.g. for serialization</summary>
      protected Power(
         T defaultValue, IContainment<T> containment)
         : base(defaultValue, containment)
      {
      }

      /// <summary>
      /// Raising a quality changes its dimension, so the result carries its own context rather than
      /// the base one.
      /// </summary>
      public override bool ChangesContext
      {
         get { return true; }
      }

      protected override System.Guid ContextId
      {
         get { return s_id; }
      }

      protected override string ValueNameFormat
      {
         // Placeholder 0 is the exponent's name and 1 is the base context's name, so the context
         // is written first.
         get { return "{1}^{0}"; }
      }

      protected override string GetShortcut(IContextWithShortcut<Guid> context)
      {
         // Compound shortcuts are bracketed so that the exponent applies to the whole term. For
         // example, "N∙m" with "2" gives "(N∙m)^2", while "m" gives "m^2".
         if (context.Shortcut.Contains("∙") || context.Shortcut.Contains("/"))
         {
            return "(" + context.Shortcut + ")^" + Value.Shortcut;
         }
         return context.Shortcut + "^" + Value.Shortcut;

      }

      #region SUBTYPES
      /// <summary>
      /// This class helps converting between multipliers using the base context.</summary>
      public abstract class Converter : SingleQualityModifierConverter<Power<T>, T>
      {
         /// <summary>
         /// This method raises the value.</summary>
         /// <param name="value">The value that should be exponentianted.</param>
         /// <param name="power">The power value.</param>
         /// <returns>A new value.</returns>
         protected abstract T Power(T value, T power);

         #region MEMBERS
         /// <summary>
         /// This method converts the value.</summary>
         /// <param name="modifier">The source modifier.</param>
         /// <param name="value">The value that should be converterd.</param>
         /// <param name="direct">Indicates whether a direct conversion or an overall conversion is intended.</param>
         /// <returns>A converted value.</returns>
         protected override T Convert(Power<T> modifier, T value, bool direct)
         {
            // A direct conversion raises the reciprocal and an overall one raises the value
            // itself. With exponent 2, 4 gives (1/4)^2 = 0.0625 directly and 16 overall.
            if (direct) value = this.Power(this.Divide(s_one, value), modifier.Value.Value);
            else value = this.Power(value, modifier.Value.Value);
            return value;
         }
         #endregion MEMBERS
      }
      #endregion SUBTYPES
   }
}
