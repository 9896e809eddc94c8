/*
 * A table of decimal prices keyed by T, where every entry shares one currency and one price type.
 * GetPrice turns a stored decimal into a new Price tagged with the list's currency and type.
 * Serialization writes currency, type and the dictionary; the Activator reads them back into a
 * blank instance.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Prices
{
    public class PriceList<T> : ISerializable
    {
        #region Fields
        private ICurrency _currency;
        private IPriceType _type;
        private Dictionary<T, decimal> _values;
        #endregion

        #region CTOR
        private PriceList()
        {
        }
        /// <summary>
        /// Keeps the given dictionary itself, not a copy, so later changes by the caller show
        /// through Values. Null gives a new empty dictionary.
        /// </summary>
        public PriceList(ICurrency currency, IPriceType type, Dictionary<T, decimal> values = null)
        {
            ValidationHelper.ValidateNonNullArgument(currency, nameof(currency));
            _currency = currency;

            ValidationHelper.ValidateNonNullArgument(type, nameof(type));
            _type = type;

            if (values == null)
                _values = new Dictionary<T, decimal>();
            else
                _values = values;
        }
        #endregion

        #region Properties
        public ICurrency Currency
        {
            get => _currency;
        }
        public IPriceType Type
        {
            get => _type;
        }
        public Dictionary<T, decimal> Values
        {
            get => _values;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds a fresh Price on every call, or returns null when the key is absent; a null key
        /// makes Dictionary throw ArgumentNullException.
        /// </summary>
        public IPrice GetPrice(T id)
        {
            if (Values.TryGetValue(id, out var value))
                return new Price(value) { Currency = Currency, Type = Type };
            else
                return null;
        }
        public void Serialize(ISerializationData data)
        {
            data.Add(_currency, "Currency", SerializationType.Unknown);
            data.Add(_type, "Type", SerializationType.Unknown);
            data.AddDictionary<T, decimal>(Values, "Values", false, SerializationType.Unknown, SerializationType.Unknown);
        }
        #endregion

        #region Serialization support
        public class Activator : IObjectActivator
        {
            #region Properties
            public bool CanFillProperties => true;
            #endregion

            #region Methods
            public object CreateObject(IDeserializationData data)
            {
                return new PriceList<T>();
            }
            /// <summary>
            /// Assigns the private fields directly and skips the constructor's null checks. Values
            /// becomes null if the stored object is not a Dictionary&lt;T, decimal&gt;.
            /// </summary>
            public void FillProperties(IDeserializationData data, object item)
            {
                (item as PriceList<T>)._currency = data.GetPropertyValue("Currency", null as ICurrency);
                (item as PriceList<T>)._type = data.GetPropertyValue("Type", null as IPriceType);
                (item as PriceList<T>)._values = data.GetPropertyValue("Values") as Dictionary<T, decimal>;
            }
            #endregion
        }
        #endregion
    }
}
