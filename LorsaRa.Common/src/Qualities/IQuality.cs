using LorsaRa.Common.Contexts;
using LorsaRa.Common.Containments;
using System;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Interface for describing quality of structured type.
	/// </summary>
	/// <typeparam name="T">Type of modifiable structure.</typeparam>
	public interface IQuality<T> : IQuality, IContainment<T>, IHaveContext<IContextWithShortcut<Guid>, Guid>
	{
		/// <summary>
		/// Value used when nothing else has been set.
		/// </summary>
		T DefaultValue { get; }
		/// <summary>
		/// Checks a value against this quality's rules.
		/// </summary>
		void Validate(T value);
		/// <summary>
		/// Gets this quality as it applies within one context.
		/// </summary>
		IQuality<T> ForContext(IContextWithShortcut<Guid> context);
	}
}
