/*
 * Holds two fixed Guid identifiers, named for the Czech crown and the euro.
 */
using System;

namespace LorsaRa.Common.Prices
{
    public static class Helper
    {
        public static readonly Guid CzechCrownID = new Guid("{7F92EAF9-223D-4525-AF85-8F4AAF994E83}");
        public static readonly Guid EuroID = new Guid("{8DDC3A6E-7B2B-4697-895D-89711200BB25}");
    }
}
