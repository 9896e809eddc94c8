using LorsaRa.Common.XML;
using LorsaRa.Modelling.Materials;
using System;

namespace CalreLor.Core
{
    /// <summary>
    /// Represents the hatch brush.
    /// </summary>
    public class HatchBrush : Brush
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public HatchBrush(HatchPattern hatch)
        {
            this.HatchPattern = hatch;
        }

        /// <summary>
        /// Gets the hatch pattern.
        /// </summary>
        public HatchPattern HatchPattern { get; private set; }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            // Stored under the property name; the Activator reads the same name back.
            data.Add(this.HatchPattern, nameof(HatchPattern));
        }

        /// <summary>
        /// Represents hatch brush activator.
        /// </summary>
        public new class Activator : Brush.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // When no pattern is stored, HorizontalLines is used as the default.
                return new HatchBrush(data.GetPropertyValue<HatchPattern>(nameof(HatchPattern), HatchPattern.HorizontalLines));
            }
        }
    }
}
