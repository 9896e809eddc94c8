using System;

namespace LorsaRa.Common
{
    /// <summary>
    /// Cultures of a thread.
    /// </summary>
    [Flags]
    public enum ThreadCultureModes : byte
    {
        None = 0,
        UICulture = 1,
        Culture = 2,
        /// <summary>
        /// All is UICulture | Culture (1 | 2 = 3); None sets neither culture.
        /// </summary>
        All = 3,
        CurrentUICulture = UICulture,
        CurrentCulture = Culture
    }
}
