/*
 * Declares the fixed numeric contexts, built by Helper.Context, that the unit definitions use as
 * scale factors: 60 and 3600 turn seconds into Minute and Hour, and 1/60 steps ArcDegree down to
 * ArcMinute and ArcSecond.
 */
using LorsaRa.Common.Contexts;
using static LorsaRa.Common.Qualities.Helper;

namespace LorsaRa.Common.Qualities
{
    public static partial class Units
    {
        public static class Numbers
        {
            public static readonly MultiCultureValueContext<double> N1 = Helper.Context(1.0, "Number1");
            public static readonly MultiCultureValueContext<double> N12 = Helper.Context(12.0, "Number12");
            public static readonly MultiCultureValueContext<double> N60 = Helper.Context(60.0, "Number60");
            /// <summary>
            /// This is the only factor here created without a name argument.
            /// </summary>
            public static readonly MultiCultureValueContext<double> N60th = Helper.Context(1.0 / 60.0);
            public static readonly MultiCultureValueContext<double> N144 = Helper.Context(144.0, "Number144");
            public static readonly MultiCultureValueContext<double> N3600 = Helper.Context(3600.0, "Number3600");
        }
    }
}
