/*
 * Holds an A value together with a wrapped IColor and presents A as one more color component,
 * placed ahead of the wrapped color's own components. The indexer sends AComponent to the A field
 * and every other component to the wrapped color. The combined component list is built on first
 * request and dropped whenever Color is replaced. Serialize writes A and Color under their
 * property names, and the nested Activator reads them back through the constructor.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Colors
{

    public struct AColor : IColor
    {
        /// <summary>
        /// Rebuilds instances only through the constructor. CanFillProperties is false and
        /// FillProperties throws, so deserialization has to go through CreateObject.
        /// </summary>
        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get
                {
                    return false;
                }
            }

            public object CreateObject(IDeserializationData data)
            {
                // The casts require the stored A to be a double and Color to be an IColor. The
                // constructor then validates both again.
                return new AColor((double)data.GetPropertyValue(nameof(A)), 
                    (IColor)data.GetPropertyValue(nameof(Color)));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// A single shared descriptor. The indexer matches it by reference, so only this instance
        /// addresses A.
        /// </summary>
        public static readonly DoubleColorComponent AComponent = new DoubleColorComponent("A", 
            Collections.ResourceValue<string>.GetValue("ColorComponent_A"));

        public AColor(double a, IColor color)
        {
            // A struct constructor must assign every field before it can use the property setters.
            _a = 0;
            _color = null;
            _colorComponents = null;

            // The values go through the setters so that A is validated and a null Color is
            // rejected.
            A = a;
            Color = color;
        }

        public double A
        {
            set
            {
                AComponent.ValidateValue(value);
                _a = value;
            }
            get
            {
                return _a;
            }
        }

        public IColor Color
        {
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Color));
                _color = value;
                // The cached list was built from the previous color's components, so it is cleared
                // here and rebuilt on the next read.
                _colorComponents = null;
            }
            get
            {
                return _color;
            }
        }

        public object this[IColorComponent colorComponent]
        {
            set
            {
                if (colorComponent == AComponent)
                {
                    // The value is checked before the cast, and the A setter validates it again.
                    colorComponent.ValidateValue(value);
                    A = (double)value;
                    return;
                }
                Color[colorComponent] = value;
            }
            get
            {
                if (colorComponent == AComponent)
                {
                    return A;
                }
                return Color[colorComponent];
            }
        }

        public IList<IColorComponent> ColorComponents
        {
            get
            {
                // Built lazily and cached per struct copy. For example, a wrapped color with 3
                // components gives an array of 4, with AComponent at index 0 and the wrapped
                // components at indexes 1 to 3.
                if (_colorComponents == null)
                {
                    IList<IColorComponent> colLorComponents = Color.ColorComponents;
                    _colorComponents = new IColorComponent[colLorComponents.Count + 1];
                    _colorComponents[0] = AComponent;
                    colLorComponents.CopyTo(_colorComponents, 1);
                }
                return _colorComponents;
            }
        }

        public void Serialize(ISerializationData data)
        {
            // Written under the same names the Activator reads.
            data.AddValueType(_a, nameof(A));
            data.Add(_color, nameof(Color));
        }

        private IColorComponent[] _colorComponents;
        private double _a;
        private IColor _color;
    }

}
