using System;

namespace LorsaRa.Common
{
	/// <summary>
	/// Identifier of type T. Equality is defined against other IId&lt;T&gt; instances.
	/// </summary>
	public interface IId<T> : IEquatable<IId<T>>
	{
		/// <summary>
		/// <para>Gets the identifier.</para>
		/// <para>Identifier type T</para>
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		T Id { get; }
	}
}
