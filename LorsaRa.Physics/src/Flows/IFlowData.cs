using System;
using System.Collections.Generic;

using LorsaRa.Physics.Flows.Intervals;

namespace LorsaRa.Physics.Flows
{
	public interface IOneFlowData
    {
		/// <summary>
		/// Returns a <see cref="Flow"/> value describing the input condition.
		/// </summary>
        Flow Input { get; }

		/// <summary>
		/// Returns a <see cref="Flow"/> value describing the difference between the input and the output.
		/// </summary>
        Flow Difference { get; }

		/// <summary>
		/// Returns a <see cref="Flow"/> value describing the output condition. The Input is equal to the output except for the values in the Difference.
		/// </summary>
		Flow Output { get; }

		/// <summary>
		/// Returns a <see cref="IFlowInterval"/> value describing the previous simulation quality. 
		/// </summary>
		IFlowInterval Tolerance { get; }
    }


	public interface IMultiFlowData : ICloneable
	{
		/// <summary>
		/// Returns a information about Input-Difference-Output dependency for each context.
		/// </summary>
		IDictionary<string, IOneFlowData> MultiData { get; }
	}
}
