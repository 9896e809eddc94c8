using System;
using System.Linq.Expressions;
using LorsaRa.Common;
using LorsaRa.Common.Containments;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Helpers of the graph canvases and the struct editors: the drawn ends of an interval, and
    /// the properties of the editor view models with their metadata.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// FromValue, moved in by epsilon when the interval leaves it out. With
        /// exceptionWhenInfinite an unbounded end throws.
        /// </summary>
        public static double GetFromValue(this IInterval<double> interval, double epsilon, bool exceptionWhenInfinite)
        {
            return EndValue(interval, interval.FromValue, interval.IncludingFrom ? 0.0 : epsilon, exceptionWhenInfinite);
        }

        /// <summary>
        /// ToValue, moved in by epsilon when the interval leaves it out.
        /// </summary>
        public static double GetToValue(this IInterval<double> interval, double epsilon, bool exceptionWhenInfinite)
        {
            return EndValue(interval, interval.ToValue, interval.IncludingTo ? 0.0 : -epsilon, exceptionWhenInfinite);
        }

        private static double EndValue(IInterval<double> interval, double value, double shift, bool exceptionWhenInfinite)
        {
            if (exceptionWhenInfinite && double.IsInfinity(value))
                throw new ArgumentOutOfRangeException(nameof(interval), value, "The interval has no finite end.");
            return value + shift;
        }

        public static PropertyWithDescriptor PropertyOf<T>(string name, bool allowDescriptorFromType = true, bool allowCustomTypeDescriptor = false, MetadataCollection metadata = null)
        {
            return LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<T>(name, allowDescriptorFromType, allowCustomTypeDescriptor, metadata);
        }

        /// <summary>
        /// Runs setter on the metadata of property (the selector names the property for the
        /// reader) and returns property.
        /// </summary>
        public static IProperty MetadataSetter<T>(this IProperty property, Expression<Func<T, object>> selector, Action<MetadataCollection> setter)
        {
            setter(property.Metadata);
            return property;
        }

        public static MetadataCollection WithName(this MetadataCollection metadata, string name)
        {
            Metadata.Name[metadata] = name;
            return metadata;
        }

        public static MetadataCollection WithName(this MetadataCollection metadata, IValue<string> name)
        {
            Metadata.Name.SetValue(metadata, name);
            return metadata;
        }

        public static MetadataCollection WithQuality(this MetadataCollection metadata, IQuality quality)
        {
            Metadata.Quality[metadata] = quality;
            return metadata;
        }

        public static MetadataCollection WithDisplayQuality(this MetadataCollection metadata, IQuality quality)
        {
            Metadata.DisplayQuality[metadata] = quality;
            return metadata;
        }
    }
}
