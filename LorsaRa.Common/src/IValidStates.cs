namespace LorsaRa.Common
{
	/// <summary>
	/// Represents a general definition for an enumeration of valid!! states and the correspondend name
	/// </summary>
	public interface IValidStates<T>
	{
		/// <summary>
		/// Gets all valid states for this instance.
		/// </summary>
		/// <value>
		/// The valid states.
		/// </value>
		Containments.IContainment<T> ValidStates { get; }
        /// <summary>
        /// Gets the name of the state.
        /// </summary>
        /// <param name="state">The state.</param>
        IName GetStateName( T state );
	}
}
