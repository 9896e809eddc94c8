using LorsaRa.Common.Contexts;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Interface for <see cref="ISingleQualityModifier{T}"/> class.
	/// </summary>
	/// <typeparam name="T">Type of modificable structure.</typeparam>
	public interface IQualityModifier<T> : IQuality<T>
	{
		/// <summary>
		/// Component qualities that this modifier combines or changes.
		/// </summary>
		IEnumerable<IQuality<T>> Qualities { get; }
		/// <summary>
		/// Gets a flag that indicates that the quality changes context.
		/// </summary>
		bool ChangesContext { get; }
		/// <summary>
		/// Gets an unique identifier for the object.
		/// </summary>
		/// <param name="contexts">Collection of contexts.</param>
		Guid GetId(IEnumerable<IContextWithShortcut<Guid>> contexts);
		/// <summary>
		/// Name, shortcut and description depend on the given contexts, as the identifier does.
		/// </summary>
		string GetName(IEnumerable<IContextWithShortcut<Guid>> contexts);
		string GetShortcut(IEnumerable<IContextWithShortcut<Guid>> contexts);
		string GetDescription(IEnumerable<IContextWithShortcut<Guid>> contexts);
	}

}
