namespace LorsaRa.Common.Bugs
{
    /// <summary>
    /// Represents an object containing relevant information about a bug.
    /// </summary>
    public interface IBugInfo
    {
        /// <summary>
        /// Writes the information to a text builder.
        /// </summary>
        /// <param name="builder">Text report builder where this info will be written into.</param>
        void WriteToText(TextReportBuilder builder);
    }
}
