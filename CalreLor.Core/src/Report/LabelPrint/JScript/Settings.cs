namespace CalreLor.Core.Report.LabelPrint.JScript
{
    /// <summary>
    /// Stores the print settings.
    /// </summary>
    public struct Settings
    {
        /// <summary>
        /// Stores the heat settings.
        /// </summary>
        public Heat Heat { get; set; }
        /// <summary>
        /// Stores the print options.
        /// </summary>
        public PrintOptions PrintOptions { get; set; }
        /// <summary>
        /// Defines the Label X offset and gap. The gap is between two consecutive labels.
        /// </summary>
        public Material Material { get; set; }
        /// <summary>
        /// Gets or sets the measurement.
        /// </summary>
        /// <value>
        /// The measurement.
        /// </value>
        public Measurement Measurement { get; set; }
        /// <summary>
        /// Height of the print font (Gothic font).
        /// </summary>
        public int TextHeight { get; set; }
    }
}
