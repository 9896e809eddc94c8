using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;
using System;
using System.Linq;

namespace LorsaRa.Modelling.Sharpdx
{
    /// <summary>
    /// Describes multisampling parameters for a resource.
    /// </summary>
    public struct MultisampleMode : ISerializable
    {
        /// <summary>
        /// Standard "no multisampling" value.
        /// </summary>
        public static MultisampleMode NoMultisampling = new MultisampleMode(0, 0);

        private int _quality; // Image quality level
        private int _type; // Number of multisamples per pixel.
                           // Use 0 to designate no multisampling

        /// <summary>
        /// Creates a new MultisampleMode with the specified type and quality level.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="quality"></param>
        public MultisampleMode(int type, int quality)
        {
            // Neither argument is range-checked, so any int is stored as given.
            this._type = type;
            this._quality = quality;
        }

        /// <summary>
        /// Gets the multisampling type.
        /// </summary>
        public int Type => _type;

        /// <summary>
        /// Gets the multisampling quality level.
        /// </summary>
        public int Quality => _quality;

        /// <summary>
        /// Overridden to return a string that indicates the multisampling type and quality.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Types 0 and 1 both show as "0x" followed by the localized "Default" label. Only
            // values above 1 show their count; for example, 4 gives "4x".
            if (_type <= 1)
            {
                return string.Format("0x - {0}", Common.Collections.ResourceValue<string>.GetValue("Default"));
            }

            return _type.ToString() + "x";
        }

        #region ISerializable Members

        /// <summary>
        /// Serializes this MultisampleMode to the specified data stream.
        /// </summary>
        /// <param name="data"></param>
        public void Serialize(ISerializationData data)
        {
            // These key names must match the ones read back in Activator.CreateObject.
            data.AddValueType<int>(this._quality, "Quality");
            data.AddValueType<int>(this._type, "Type");
        }

        /// <summary>
        /// Creates deserialized instances of a MultisampleMode.
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members

            /// <summary>
            /// Not supported. Indicates that this object can be completely reinitialized.
            /// </summary>
            public bool CanFillProperties
            {
                // This must stay false because FillProperties below throws.
                get { return false; }
            }

            /// <summary>
            /// Recreates a MultisampleMode from the specified deserialization data.
            /// </summary>
            /// <param name="data"></param>
            /// <returns></returns>
            public object CreateObject(IDeserializationData data)
            {
                // A missing key reads as 0, so data with no entries recreates the same value as
                // NoMultisampling.
                int type = data.GetPropertyValue<int>("Type", 0);
                int quality = data.GetPropertyValue<int>("Quality", 0);

                return new MultisampleMode(type, quality);
            }

            /// <summary>
            /// Not supported.
            /// </summary>
            /// <param name="data"></param>
            /// <param name="item"></param>
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }

            #endregion
        }

        #endregion
    }
}
