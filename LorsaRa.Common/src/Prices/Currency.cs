/*
 * A currency keyed by its string code, which registers itself in Currencies.AllCurrencies unless
 * that code is already present. Serialization writes only the code. Deserialization returns the
 * registered instance with that code, so every deserialized currency with one code is the same
 * shared object.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.Prices
{
    // Currency ID (alfa code specified in ISO standard 4217) 
    public class Currency : MultiCultureContextWithShortcut<string>, ICurrency
    {
        #region CTOR
        public Currency(string id, IMultiCulture<string> name, IMultiCulture<string> shortcut)
            : base(id, name, shortcut)
        {
            // A second instance with an existing code is still constructed but not registered, so
            // lookups keep returning the first.
            if (!Currencies.AllCurrencies.Any(c => c.Id == id))
                (Currencies.AllCurrencies as IList<ICurrency>).Add(this);
        }
        #endregion

        #region Properties
        public string Code => Id;
        #endregion

        #region Methods
        public override string ToString()
        {
            return string.Format("{0} [{1}] ({2})", Name, Code, Shortcut);
        }
        public override void Serialize(ISerializationData data)
        {
            data.Add(Id, "Id", SerializationType.Unknown);
        }
        #endregion

        #region Serialization support
        public new class Activator : MultiCultureContextWithShortcut<Guid>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                var id = data.GetPropertyValue("Id") as string;
                // First throws InvalidOperationException when no registered currency has this id.
                // Reading Currencies here runs its static initializer if needed, which registers
                // CZK, EUR and PLN.
                return Currencies.AllCurrencies.First(c => c.Id == id);
            }
            /// <summary>
            /// Empty because CreateObject already returns a complete registered instance.
            /// </summary>
            public override void FillProperties(IDeserializationData data, object item)
            {
            }
        }
        #endregion
    }
}
