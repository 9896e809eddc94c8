namespace CalreLor.Core.Report.LabelPrint
{
    /// <summary>
    /// String constants for photocell types, where each constant's value equals its own name: e,
    /// l0, l1, l2, c, m, y and k.
    /// </summary>
    public static class PhotocellTypes
    {
        public const string e = "e";
        public const string l0 = "l0";
        public const string l1 = "l1";
        public const string l2 = "l2";
        public const string c = "c";
        public const string m = "m";
        public const string y = "y";
        public const string k = "k";
    }
}
