namespace CalreLor.Core.Report.LabelPrint.JScript
{
    /// <summary>
    /// Defines heat (burn) usage of JScript printer.
    /// </summary>
    public struct Heat
    {
        /// <summary>
        /// Gets or sets the speed in mm/sec.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        public int Speed { get; set; }
        /// <summary>
        /// Gets or sets the value of head.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public int Value { get; set; }
        /// <summary>
        /// Gets or sets the printing method.
        /// </summary>
        /// <value>
        /// The printing method.
        /// </value>
        public PrintingMethod PrintingMethod { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [enable ribbon saver].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [enable ribbon saver]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableRibbonSaver { get; set; }
        /// <summary>
        /// Gets or sets the back feed speed.
        /// </summary>
        /// <value>
        /// The back feed speed.
        /// </value>
        public int BackFeedSpeed { get; set; }
    }
}
