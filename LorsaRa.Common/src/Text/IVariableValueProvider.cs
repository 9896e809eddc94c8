namespace LorsaRa.Common.Text
{
	/// <summary>
	/// Interface for variable value provider.
	/// </summary>
	public interface IVariableValueProvider
	{
		/// <summary>
		/// Gets value of a variable.
		/// </summary>
		/// <param name="variableName">Name of the variable.</param>
		/// <returns>Value of the variable or null, if the value doesn't exist.</returns>
		object GetValue(string variableName);
	}
}
