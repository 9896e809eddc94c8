/*
 * A color held as three linear float channels. ColorSRGB converts each channel on its own through
 * ColorSRGB.CorrectTo when reading and ColorSRGB.CorrectFrom when writing. The indexer reads and
 * writes one channel through the shared component descriptors. The operators do component-wise
 * arithmetic. Serialize writes the channels under "R", "G" and "B", and the nested Activator reads
 * the same names back, so those keys must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Provides an RGB color that uses 4-bytes (0xFF..0x00) for each component: Red, Green and Blue and nonlinear correction.
    /// </summary>
    [DebuggerDisplay("R:{R}, G:{G}, B:{B}")]
    public struct ColorScRGB : IEquatable<ColorScRGB>, IColor, IColorScRGB, IColorSRGBWritable, IColorSRGB, ISerializable
    {
        #region Static members

        /// <summary>
        /// Reference white (2° observer, D65) that ColorLuv passes to GetColorXYZ and SetColorXYZ
        /// whenever it converts through its ColorScRGB property.
        /// </summary>
        public static readonly XYZTristimulusReference TristimulusReference = XYZTristimulusReference.GetTristimulus(XYZTristimulusReference.Observers.CIE_1931_2Deg, XYZTristimulusReference.Illuminants.D65);
        public static readonly FloatColorComponent RComponent = new FloatColorComponent("R", ResourceValue<string>.GetValue("ColorComponent_R"), float.MinValue, float.MaxValue, 0, 1, 3);
        public static readonly FloatColorComponent GComponent = new FloatColorComponent("G", ResourceValue<string>.GetValue("ColorComponent_G"), float.MinValue, float.MaxValue, 0, 1, 3);
        public static readonly FloatColorComponent BComponent = new FloatColorComponent("B", ResourceValue<string>.GetValue("ColorComponent_B"), float.MinValue, float.MaxValue, 0, 1, 3);
        /// <summary>
        /// Order R, G, B; the indexer passes this list to ColorHelper.Validate before it compares
        /// the descriptor.
        /// </summary>
        private static IList<IColorComponent> _colorComponents = new IColorComponent[] { RComponent, GComponent, BComponent };

        #endregion

        /// <summary>
        /// Public and mutable, with no clamping here: values below 0 or above 1 are kept as they
        /// are.
        /// </summary>
        public float R;
        public float G;
        public float B;

        /// <summary>
        /// Initializes a new instance of the ColorScRGB structure with value provided.
        /// </summary>
        /// <param name="r">Red component.</param>
        /// <param name="g">Green component.</param>
        /// <param name="b">Blue component.</param>
        public ColorScRGB(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }

        /// <summary>
        /// Gets the R, G and B components of the color.
        /// </summary>
        ColorScRGB IColorScRGB.ColorScRGB { get { return this; } }

        /// <summary>
        /// Gets the R, G and B components of the color.
        /// </summary>
        public ColorSRGB ColorSRGB
        {
            // Each channel is corrected independently. The setter narrows the CorrectFrom result
            // with a float cast.
            get { return new ColorSRGB(ColorSRGB.CorrectTo(R), ColorSRGB.CorrectTo(G), ColorSRGB.CorrectTo(B)); }
            set
            {
                R = (float)ColorSRGB.CorrectFrom(value.R);
                G = (float)ColorSRGB.CorrectFrom(value.G);
                B = (float)ColorSRGB.CorrectFrom(value.B);
            }
        }

        /// <summary>
        /// Gets a specific component of the color by component.
        /// </summary>
        public object this[IColorComponent colorComponent]
        {
            get
            {
                // Descriptors are compared by reference after validation, so anything that passes
                // and is neither R nor G falls through to B.
                ColorHelper.Validate(colorComponent, ColorComponents);
                if (colorComponent == RComponent)
                    return R;
                if (colorComponent == GComponent)
                    return G;
                return B; //BComponent
            }
            set
            {
                ColorHelper.Validate(colorComponent, ColorComponents);
                // The casts below unbox, so value must be a boxed float; a boxed double would fail
                // the cast if ValidateValue let it through.
                colorComponent.ValidateValue(value);

                if (colorComponent == RComponent)
                    R = (float)value;
                else if (colorComponent == GComponent)
                    G = (float)value;
                else //BComponent
                    B = (float)value;
            }
        }

        /// <summary>
        /// Gets the components of the color.
        /// </summary>
        public IList<IColorComponent> ColorComponents
        {
            get { return _colorComponents; }
        }

        public void Serialize(ISerializationData data)
        {
            // These keys match the nameof(R/G/B) lookups in Activator.CreateObject; renaming one
            // side breaks the round trip.
            data.AddValueType(R, "R");
            data.AddValueType(G, "G");
            data.AddValueType(B, "B");
        }

        public override int GetHashCode()
        {
            // Summing the channels keeps the hash consistent with Equals, but permutations such as
            // (0.1, 0.2, 0.5) and (0.5, 0.1, 0.2) share a hash.
            return (R + G + B).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return (obj is ColorScRGB && Equals((ColorScRGB)obj));
        }

        public bool Equals(ColorScRGB other)
        {
            // Exact float comparison, with no tolerance; under IEEE rules a NaN channel makes a
            // color unequal even to itself.
            return R == other.R && G == other.G && B == other.B;
        }

        /// <summary>
        /// Component-wise product, e.g. (0.5, 1, 0.2) * (0.5, 0.5, 1) gives (0.25, 0.5, 0.2).
        /// </summary>
        public static ColorScRGB operator *(ColorScRGB c1, ColorScRGB c2)
        {
            return new ColorScRGB(c1.R * c2.R, c1.G * c2.G, c1.B * c2.B);
        }

        /// <summary>
        /// Uniform scale: 0.5f * (1, 0.4, 0) gives (0.5, 0.2, 0).
        /// </summary>
        public static ColorScRGB operator *(float r, ColorScRGB c2)
        {
            return new ColorScRGB(r * c2.R, r * c2.G, r * c2.B);
        }

        /// <summary>
        /// Channels are added without clamping, so (0.8, 0, 0) + (0.5, 0, 0) gives R = 1.3.
        /// </summary>
        public static ColorScRGB operator +(ColorScRGB c1, ColorScRGB c2)
        {
            return new ColorScRGB(c1.R + c2.R, c1.G + c2.G, c1.B + c2.B);
        }

        /// <summary>
        /// Rebuilds a ColorScRGB in one step through CreateObject. CanFillProperties is false and
        /// FillProperties throws, so the two-phase fill path cannot be used for this type.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }
            public object CreateObject(IDeserializationData data)
            {
                // A missing channel defaults to 0, so an empty record yields black (0, 0, 0).
                return new ColorScRGB(
                    data.GetPropertyValue<float>(nameof(R), 0),
                     data.GetPropertyValue<float>(nameof(G), 0),
                     data.GetPropertyValue<float>(nameof(B), 0)
                    );
            }
            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

    }
}
