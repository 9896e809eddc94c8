using System;
using System.Linq.Expressions;
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;

namespace LorsaRa.Math.WPF
{
    /// <summary>
    /// Sets a property's editor metadata in one expression: name, quality and display quality.
    /// </summary>
    public static class MetadataSetterHelper
    {
        /// <summary>
        /// Runs setter on the metadata of property (the property selector names it for the reader)
        /// and returns property.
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
