#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Qualities;

#endregion Using

namespace LorsaRa.Physics.Qualities
{
	/// <summary>
	/// Helper class for qualities. Contains text constants and useful extension methods.
	/// </summary>
	public static class Helper
	{
		#region Qualities

        /// <summary className="atmosphere">
        /// Atmospheric pressure at sea level: ::-::p::-::
        /// </summary>
		public const string Text_AtmosphericPressure = "AtmosphericPressure";
        /// <summary className="pressure">
        /// Difference between total pressure and static pressure: ::-::p_d::-::
        /// </summary>
		public const string Text_DynamicPressure = "DynamicPressure";
        /// <summary className="area">
        /// The valve size is measured in terms of the effective area through which water flows and is S.
        /// </summary>
		public const string Text_EffectiveArea = "EffectiveArea";
        /// <summary className="humidity">
        /// Amount of water vapour in air before saturation: ::-::φ::-::
        /// </summary>
		public const string Text_RelativeHumidity = "RelativeHumidity";
        /// <summary className="speed">
        /// Speed. ::-::v::-::
        /// </summary>
		public const string Text_Speed = "Speed";
        /// <summary className="pressure">
        /// Also called pressure. ::-::p::-::
        /// </summary>
		public const string Text_StaticPressure = "StaticPressure";
        /// <summary className="temperature">
        /// Temperature. ::-::T::-::
        /// </summary>
		public const string Text_Temperature = "Temperature";
        /// <summary className="pressure">
        /// Sum of static pressure and dynamic pressure: ::-::p_t::-::
        /// </summary>
        public const string Text_TotalPressure = "TotalPressure";
        /// <summary className="volume_flow">
        /// Flow.
        /// </summary>
        public const string Text_VolumeFlow = "VolumeFlow";

		#endregion Qualities

        #region Names
        /// <summary>
        /// Erstellt einen Kontext mit einem Namen, der in ResourceValue umgesetzt wird (aus (ContextBase)value.Shortcut + "_Name"). Falls eine Ressource gefunden wird, wird der Wert durch den lokal spezifischen string aus dieser Ressource erstzt.
        /// </summary>
        /// <param name="value">Der Wert zu dem auch der Name erstellt werden soll.</param>
        /// <param name="name">Der Name in englisch (aus dem ein Resource-Key gebildet wird, der dann durch die lokalisierte Ressource ersetzt wird).</param>
        /// <returns></returns>
        public static MultiCultureValueContext<double> ContextWithShortcut(this double value, string name)
        {
            // Builds both keys from the same English name, for example "Hour" becomes "Hour_Name"
            // and "Hour_Shortcut". These keys must exist in the resources for localized text to
            // replace them.
            return value.Context(name: new ResourceValue<string>(name + "_Name"), shortcut: new ResourceValue<string>(name + "_Shortcut"));
        }

        /// <summary>
        /// Erstellt einen Kontext mit einem Namen, der in ResourceValue umgesetzt wird (aus (ContextBase)value.Shortcut + "_Name"). Falls eine Ressource gefunden wird, wird der Wert durch den lokal spezifischen string aus dieser Ressource erstzt.
        /// </summary>
        /// <param name="value">Der Wert zu dem auch der Name erstellt werden soll.</param>
        /// <param name="name">Der Name in englisch (aus dem ein Resource-Key gebildet wird, der dann durch die lokalisierte Ressource ersetzt wird).</param>
        /// <returns></returns>
        public static MultiCultureValueContext<double> Context(this double value, string name)
        {
            // Same as ContextWithShortcut but sets no shortcut, so the resulting context has only
            // a localized name.
            return value.Context(name: new ResourceValue<string>(name + "_Name"), shortcut: null);
        }
        public static Common.Contexts.MultiCultureContextWithShortcut<T> ContextWithShortcut<T>(this T id, string name)
        {
            return Physics.Helper.ContextWithShortcut(id, name);
        }
        #endregion Names

        #region SIQualities
        /// <summary>
        /// This is an iterator, so every enumeration runs again and reads the SI static fields as
        /// they are at that moment; nothing is cached. The order sets which unit the lookup methods
        /// below return first.
        /// </summary>
        public static IEnumerable<Quality> BaseSIQualities
        {
            get
            {
                /// Die Basiseinheiten
                yield return SI.Base.Ampere;
                yield return SI.Base.Meter;
                yield return SI.Base.Gram;
                yield return SI.Base.Kilogram;
                yield return SI.Base.Second;
                yield return SI.Base.Ampere;
                yield return SI.Base.Kelvin;
                yield return SI.Base.Mole;
                yield return SI.Base.Candela;
            }
        }

        /// <summary>
        /// This is an iterator like BaseSIQualities, and its yield order decides which derived unit
        /// wins a lookup when several shortcuts match.
        /// </summary>
        public static IEnumerable<Quality> DerivedSIQualities
        {
            get
            {
                /// Die Derived-Einheiten
                yield return SI.Derived.Hertz;
                yield return SI.Derived.Radian;
                yield return SI.Derived.Steradian;
                yield return SI.Derived.Pascal;
                yield return SI.Derived.Joule;
                yield return SI.Derived.Watt;
                yield return SI.Derived.Coulomb;
                yield return SI.Derived.Volt;
                yield return SI.Derived.Bell;
                yield return SI.Derived.Farad;
                yield return SI.Derived.Ohm;
                yield return SI.Derived.Siemens;
                yield return SI.Derived.Weber;
                yield return SI.Derived.Tesla;
                yield return SI.Derived.Henry;
                yield return SI.Derived.Celsius;
                yield return SI.Derived.Lumen;
                yield return SI.Derived.Lux;
                yield return SI.Derived.Becquerel;
                yield return SI.Derived.Gray;
                yield return SI.Derived.Sievert;
                yield return SI.Derived.Katal;
                yield return SI.Derived.DeciBell;
                yield return SI.Derived.SquareMeter;
                yield return SI.Derived.CubicMeter;
                yield return SI.Derived.MeterPerSecond;
                yield return SI.Derived.MeterPerSecondSquared;
                yield return SI.Derived.KilogramPerCubicMeter;
                yield return SI.Derived.CubicMeterPerSecond;
                yield return SI.Derived.CelsiusDifference;
                yield return SI.Derived.KelvinDifference;
                yield return SI.Derived.PascalDifference;
                yield return SI.Derived.RelativeHumidity;
                yield return SI.Derived.Effectivity;
                yield return SI.Derived.RevolutionsPerSecond;
            }
        }

		/// <summary>
		/// Returns the first base unit whose shortcut equals the given text, ignoring case; it
		/// returns null when no unit matches.
		/// </summary>
		public static Quality GetBaseSIQuality(string shortcut)
		{
			// Matching is by equality, so a short query such as "m" cannot hit an earlier unit whose
			// shortcut merely contains that letter. Units with no shortcut are skipped.
			return BaseSIQualities.FirstOrDefault(q => q != null && q.Shortcut != null && string.Equals(q.Shortcut, shortcut, System.StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Returns the first derived unit whose shortcut equals the given text, ignoring case; it
		/// returns null when none matches.
		/// </summary>
		public static Quality GetDerivedSIQuality(string shortcut)
		{
			return DerivedSIQualities.FirstOrDefault(q => q != null && q.Shortcut != null && string.Equals(q.Shortcut, shortcut, System.StringComparison.OrdinalIgnoreCase));
		}
		
		/// <summary>
		/// Searches base units before derived ones, so when both match the text, the base unit is
		/// returned.
		/// </summary>
		public static Quality GetSIQuality(string shortcut)
		{
			var q1s = BaseSIQualities.Concat(DerivedSIQualities);
			// Uses the same equality rule as the two methods above.
			return q1s.FirstOrDefault(q => q != null && q.Shortcut != null && string.Equals(q.Shortcut, shortcut, System.StringComparison.OrdinalIgnoreCase));
		}
        #endregion SIQualities
	}
}
