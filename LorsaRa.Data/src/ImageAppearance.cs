/*
 * An appearance that adds an IUri to the inherited name and tag. Each override carries the Uri
 * along: AvailableProperties lists UriProperty after the base properties, and Serialize writes the
 * uri under the name "Uri". DoClone copies it, and Activator reads it back under the same name.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Data
{
    /// <summary>
    /// An appearance given by an image (or symbol) file at Uri.
    /// </summary>
    public class ImageAppearance : Appearance
    {
        /// <summary>
        /// Describes the Uri property; its display name comes from the resource "Uri".
        /// </summary>
        public static readonly IProperty UriProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ImageAppearance>(nameof(Uri),
            false, false, new ResourceValue<string>(nameof(Uri)));

        private IUri _uri;

        /// <summary>
        /// Parameterless constructor for Activator, which fills _uri afterwards in FillProperties.
        /// </summary>
        protected ImageAppearance()
        { }

        public ImageAppearance(IMultiCulture<string> name, object tag, IUri uri)
            : base(name, tag)
        {
            _uri = uri;
        }

        public IUri Uri { get => _uri; set => _uri = value; }

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (IProperty property in base.AvailableProperties)
                    yield return property;
                // UriProperty is yielded after all of the base properties.
                yield return UriProperty;
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The name "Uri" here must match the name Activator.FillProperties reads.
            data.Add(_uri, nameof(Uri));
        }

        protected override object DoClone()
        {
            ImageAppearance clone = base.DoClone() as ImageAppearance;
            // The clone gets its uri through CloneOrDefault.
            clone._uri = _uri.CloneOrDefault();
            return clone;
        }

        public new class Activator : Appearance.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new ImageAppearance();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                (item as ImageAppearance)._uri = data.GetPropertyValue<IUri>(nameof(Uri));
            }
        }
    }
}
