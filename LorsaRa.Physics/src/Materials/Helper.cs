/*
 * Registers four double-valued dynamic properties on DynamicProperties and gives each a resource
 * name key and a unit. AtmosphericPressure is stored in pascal and shown in kilopascal;
 * Temperature is in kelvin; StaticPressure is in pascal; RelativeHumidity uses its own quality.
 * The extension methods read and write these values on any IHaveDynamicProperties item. A matching
 * IProperty is kept for each property for code that works with IProperty.
 */
using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Qualities;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common;
using LorsaRa.Common.Containments;

namespace LorsaRa.Physics.Materials
{
     using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Containments;
	using LorsaRa.Common.Contexts;
    using LorsaRa.Common.PropertyDefinitions;
    using LorsaRa.Common.Qualities;
	using LorsaRa.Common.XML;

    public static class Helper
    {
        #region Fields

        /// <summary>
        /// Assigned only in the static constructor, so they are set before any extension method
        /// below can run.
        /// </summary>
        public static readonly DynamicProperty AtmosphericPressureProperty;
        public static readonly DynamicProperty TemperatureProperty;
        public static readonly DynamicProperty RelativeHumidityProperty;
        public static readonly DynamicProperty StaticPressureProperty;
        public static readonly IProperty AtmosphericPressureIProperty;
        public static readonly IProperty TemperatureIProperty;
        public static readonly IProperty RelativeHumidityIProperty;
        public static readonly IProperty StaticPressureIProperty;

        #endregion //Fields

        #region Constructors

        static Helper()
        {
            // Defaults to the standard-atmosphere constant, so items that never set it still read
            // a pressure.
            AtmosphericPressureProperty = DynamicProperty.Register<double>("AtmosphericPressure", typeof(DynamicProperties), Qualities.Constants.StandardAtmosphere);
            Metadata.Name.SetValue(AtmosphericPressureProperty.Metadata, new ResourceValue<String>("AtmosphericPressure_Name"));
            Metadata.Quality[AtmosphericPressureProperty.Metadata] = LorsaRa.Common.Qualities.SI.Derived.Pascal;
            // The display unit is pascal multiplied by the kilo prefix, so a stored 101325 Pa
            // would be shown as 101.325 kPa.
            Metadata.DisplayQuality[AtmosphericPressureProperty.Metadata] = LorsaRa.Common.Qualities.SI.Derived.Pascal.Multiply(LorsaRa.Common.Qualities.SI.Prefixes.Kilo);
            
            // NaN as the default means a temperature that was never set reads back as NaN, not
            // zero; the same holds for StaticPressure and RelativeHumidity.
            TemperatureProperty = DynamicProperty.Register<double>("Temperature", typeof(DynamicProperties), Double.NaN);
            Metadata.Name.SetValue(TemperatureProperty.Metadata, new ResourceValue<String>("Temperature_Name"));
            Metadata.Quality[TemperatureProperty.Metadata] = LorsaRa.Common.Qualities.SI.Base.Kelvin;
            
            StaticPressureProperty = DynamicProperty.Register<double>("StaticPressure", typeof(DynamicProperties), Double.NaN);
            Metadata.Name.SetValue(StaticPressureProperty.Metadata, new ResourceValue<String>("StaticPressure_Name"));
            Metadata.Quality[StaticPressureProperty.Metadata] = LorsaRa.Common.Qualities.SI.Derived.Pascal;

            RelativeHumidityProperty = DynamicProperty.Register<Double>("RelativeHumidity", typeof(DynamicProperties), Double.NaN);
            Metadata.Name.SetValue(RelativeHumidityProperty.Metadata, new ResourceValue<String>("RelativeHumidity_Name"));
            Metadata.Quality[RelativeHumidityProperty.Metadata] = LorsaRa.Common.Qualities.SI.Derived.RelativeHumidity;

            // Taken from each registered DynamicProperty, so these must come after the Register
            // calls above.
            AtmosphericPressureIProperty = AtmosphericPressureProperty.Property;
            TemperatureIProperty = TemperatureProperty.Property;
            RelativeHumidityIProperty = RelativeHumidityProperty.Property;
            StaticPressureIProperty = StaticPressureProperty.Property;
        }

        #endregion //Constructors
        
        #region Methods

        public static Boolean IsDifference(this IMaterial material)
        {
            // The flag is a boolean property defined in LorsaRa.Math.Helper, not one of the four
            // registered here.
            return material.Value<Boolean>(LorsaRa.Math.Helper.IsDifferenceProperty);
        }

        public static Double StaticPressure(this IHaveDynamicProperties item)
        {
            return item.Value<Double>(StaticPressureProperty);
        }

        public static Boolean SetStaticPressure(this IHaveDynamicProperties item, double value)
        {
            // Returns the result of the underlying SetValue call without changing it; the same
            // pattern is used by every setter here.
            return item.SetValue<Double>(StaticPressureProperty, value);
        }

        /// <returns>Value in Kelvin</returns>
        public static Double Temperature(this IHaveDynamicProperties item)
        {
            return item.Value<Double>(TemperatureProperty);
        }

        public static Boolean SetTemperature(this IHaveDynamicProperties item, Double value)
        {
            return item.SetValue<Double>(TemperatureProperty, value);
        }

        /// <summary>
        /// Reads the RelativeHumidity dynamic property, which is NaN until set.
        /// </summary>
        public static Double RelativeHumidity(this IHaveDynamicProperties item)
        {
            return item.Value<Double>(RelativeHumidityProperty);
        }

        public static Boolean SetRelativeHumidity(this IHaveDynamicProperties item, Double value)
        {
            return item.SetValue<Double>(RelativeHumidityProperty, value);
        }

        /// <summary>
        /// Unless it is set, this returns the standard-atmosphere default given at registration.
        /// </summary>
        public static Double AtmosphericPressure(this IHaveDynamicProperties item)
        {
            return item.Value<Double>(AtmosphericPressureProperty);
        }

        public static Boolean SetAtmosphericPressure(this IHaveDynamicProperties item, Double value)
        {
            return item.SetValue<Double>(AtmosphericPressureProperty, value);
        }

        #endregion //Methods
    }
}
