/*
 * Byte-backed enum of the And, Or and Xor binary logical operators.
 */
namespace LorsaRa.Common
{
	public enum LogicalBinaryOperators : byte
	{
		And, 

		Or, 
		
		Xor,
	}
}
