/*
 * A decimal amount tagged with a currency and a price type; both setters route changes through the
 * base SetValue with a changed flag.
 */
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Prices
{
    public class Price : ValueWritable<decimal>, IPrice
    {
        #region Fields
        private ICurrency _currency;
        private IPriceType _type;
        #endregion

        #region CTOR
        public Price(decimal value = 0) : base(value)
        {
        }
        #endregion

        #region Properties
        public ICurrency Currency
        {
            get => _currency;
            // The flag compares references, since == on interface types is reference equality;
            // assigning the same instance passes false.
            set => SetValue(nameof(Currency), !(_currency == value), value, ref _currency);
        }
        public IPriceType Type
        {
            get => _type;
            set => SetValue(nameof(Type), !(_type == value), value, ref _type);
        }
        #endregion

        #region Serialization support
        public new class Activator : ValueWritable<decimal>.Activator
        {
            /// <summary>
            /// Only Value is read when creating the object.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new Price((decimal)data.GetPropertyValue("Value"));
            }
        }
        #endregion
    }
}
