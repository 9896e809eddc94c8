using System.Collections.Generic;

namespace LorsaRa.Common.Text
{
	/// <summary>
	/// Interface for object that parses and processes string variables.
	/// 
	/// Example: $(VARIABLE_NAME)
	/// </summary>
	public interface ITextVariableParser
	{
		/// <summary>
		/// Gets text variables.
		/// </summary>
		/// <param name="text">Text that contains text variables.</param>
		IEnumerable<string> GetVariables(string text);

		/// <summary>
		/// Gets name from text variable.
		/// </summary>
		/// <param name="variable">Text variable.</param>
		string GetVariableName(string variable);
	}
}
