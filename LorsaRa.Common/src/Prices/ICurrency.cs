using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Prices
{
    /// <summary>
    /// Currency with code to differentiate the money it uses from others.
    /// </summary>
    public interface ICurrency : IContextWithShortcut<string>
    {
        /// <summary>
        /// Code of the currency. Not to be confused with a shortcut.
        /// </summary>
        string Code { get; }
    }
}
