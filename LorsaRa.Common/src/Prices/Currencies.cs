/*
 * Declares the built-in currencies and the registry that each Currency constructor adds itself to.
 */
using LorsaRa.Common.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.Prices
{
    public static class Currencies
    {
        /// <summary>
        /// Must stay above the currency fields. Static initializers run in textual order, and each
        /// Currency constructor casts this field to IList and adds to it.
        /// </summary>
        public static IEnumerable<ICurrency> AllCurrencies = new List<ICurrency>();

        public static ICurrency CZK = new Currency(
            id: "CZK",
            name: new ResourceValue<string>("CZK_Name"),
            shortcut: new ResourceValue<string>("CZK_Shortcut"));

        public static ICurrency EUR = new Currency(
            id: "EUR",
            name: new ResourceValue<string>("EUR_Name"),
            shortcut: new ResourceValue<string>("EUR_Shortcut"));

        public static ICurrency PLN = new Currency(
            id: "PLN",
            name: new ResourceValue<string>("PLN_Name"),
            shortcut: new ResourceValue<string>("PLN_Shortcut"));
    }
}
