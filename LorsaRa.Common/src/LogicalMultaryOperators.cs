namespace LorsaRa.Common
{
    /// <summary>
    /// Logical operations that combine multiple operands.
    /// </summary>
    public enum LogicalMultaryOperators : byte
    {
        /// <summary>
        /// Values are stored in a byte, so new operators must stay within 0 to 255.
        /// </summary>
        And = 0,
        Or = 1
    }
}
