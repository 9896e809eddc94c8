/*
 * Pairs a currency with a price type under a Guid identity, and offers a factory that builds such
 * a pair once both parts are chosen. Both setters run ValidationHelper's null check, so the public
 * constructors never leave either part null. Serialize writes the base identity first and then
 * Currency and Type. The Activator restores them in the same order.
 */
using LorsaRa.Common.Factories;
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.Prices
{
    public class PriceContext : Id<Guid>, IPriceContext
    {
        #region Fields
        private ICurrency _currency;
        private IPriceType _type;
        #endregion

        #region CTOR
        public PriceContext(ICurrency currency, IPriceType type, Guid id)
            : base(id)
        {
            Currency = currency;
            Type = type;
        }
        /// <summary>
        /// With no id given, the identity is Guid.Empty.
        /// </summary>
        public PriceContext(ICurrency currency, IPriceType type)
            : base(Guid.Empty)
        {
            Currency = currency;
            Type = type;
        }
        /// <summary>
        /// For the Activator only; both fields stay null until FillProperties assigns them.
        /// </summary>
        private PriceContext()
        {
        }
        #endregion

        #region Properties
        public ICurrency Currency
        {
            get => _currency;
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Currency));
                _currency = value;
            }
        }
        public IPriceType Type
        {
            get => _type;
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Type));
                _type = value;
            }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, Currency);
        }
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.Add(_currency, "Currency", SerializationType.Unknown);
            data.Add(_type, "Type", SerializationType.Unknown);
        }
        #endregion

        #region Serialization support
        public new class Activator : Id<Guid>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PriceContext();
            }
            public override void FillProperties(IDeserializationData data, object item)
            {
                // The assignments below go through the validating setters. A missing Currency or
                // Type, or a value of another type, becomes null and hits the null check.
                base.FillProperties(data, item as Id<Guid>);

                (item as PriceContext).Currency = data.GetPropertyValue("Currency") as ICurrency;
                (item as PriceContext).Type = data.GetPropertyValue("Type") as IPriceType;
            }
        }
        /// <summary>
        /// Collects Currency and Type one at a time. Each real change raises PropertyChanged for
        /// CanCreateObject so listeners can re-check it. Assigning the same reference again raises
        /// nothing.
        /// </summary>
        public class Factory : Factory<IPriceContext>
        {
            #region Fields
            private ICurrency _currency;
            private IPriceType _type;
            #endregion

            #region CTOR
            public Factory() : base("PriceContext")
            {
            }
            #endregion

            #region Properties
            public override bool CanCreateObject
            {
                get
                {
                    return Currency != null && Type != null;
                }
            }
            public ICurrency Currency
            {
                get => _currency;
                set
                {
                    if (_currency == value)
                        return;

                    _currency = value;
                    OnPropertyChanged(nameof(CanCreateObject));
                }
            }
            public IPriceType Type
            {
                get => _type;
                set
                {
                    if (_type == value)
                        return;

                    _type = value;
                    OnPropertyChanged(nameof(CanCreateObject));
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Uses the two-argument constructor, so every created context has Guid.Empty as its
            /// id. If CanCreateObject is false, the missing part reaches the constructor's null
            /// check.
            /// </summary>
            public override IPriceContext CreateObject()
            {
                return new PriceContext(Currency, Type);
            }
            #endregion
        }
        #endregion
    }
}
