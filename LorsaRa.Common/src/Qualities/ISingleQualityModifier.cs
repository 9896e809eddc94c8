using LorsaRa.Common.Contexts;
using System;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Interface for describing type of quality modification.
	/// </summary>
	/// <typeparam name="T">Type of modifiable structure.</typeparam>
	public interface ISingleQualityModifier<T> : IQualityModifier<T>
	{
		/// <summary>
		/// The one quality this modifier changes.
		/// </summary>
		IQuality<T> Quality { get; }
	}
}
