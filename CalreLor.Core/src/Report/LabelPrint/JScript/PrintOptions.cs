namespace CalreLor.Core.Report.LabelPrint.JScript
{
    /// <summary>
    /// Defines additional options to print.
    /// </summary>
    public struct PrintOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether [rotate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [rotate]; otherwise, <c>false</c>.
        /// </value>
        public bool Rotate { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [tear off mode].
        /// </summary>
        /// <value>
        /// <c>true</c> if [tear off mode]; otherwise, <c>false</c>.
        /// </value>
        public bool TearOffMode { get; set; }
    }
}
