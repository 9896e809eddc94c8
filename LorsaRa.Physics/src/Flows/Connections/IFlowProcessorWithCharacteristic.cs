namespace LorsaRa.Physics.Flows.Connections
{
	/// <summary>
	/// Defines a flow processors with an characteristic.
	/// </summary>
	/// <typeparam name="T">
    /// Type of the characteristic a flow process has.
	/// </typeparam>
	public interface IFlowProcessorWithCharacteristic<T> : IFlowProcessor
		where T : class
	{
		/// <summary>
		/// Gets or sets the characteristic that defines the function of 
		/// the flow processor.
		/// </summary>
		/// <remarks>
		/// Dynamic properties that specify a (reference to a) directionless (but 
		/// using positive values definining flows in both directions) 
		/// characteristic for a flow processor should have a name that ends
		/// with "Characteristic".
		/// </remarks>
		T Characteristic { get; set; }
	}
}
