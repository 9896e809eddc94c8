using System;

namespace LorsaRa.Common.Specifications
{
	/// <summary>
	/// Named specification that raises events around setting it on a target.
	/// </summary>
	public interface ISpecification
	{
		/// <summary>
		/// Name of the specification.
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Raised as setting the specification begins.
		/// </summary>
		event EventHandler<SpecificationSetEventArgs> SpecificationSetStarted;
		/// <summary>
		/// Raised once setting the specification is done.
		/// </summary>
		event EventHandler<SpecificationSetEventArgs> SpecificationSetCompleted;
	}

	/// <summary>
	/// Specification for targets of type T; call CanSet before Set.
	/// </summary>
	public interface ISpecification<T> : ISpecification
	{
		/// <summary>
		/// Checks if specification can be set on target object.
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		bool CanSet(T target);
		/// <summary>
		/// Sets the specification on target object. If target object already contains the same qualitites of this specification, the quality is replaced.
		/// </summary>
		/// <param name="target"></param>
		/// <param name="updateAppearances"></param>
		/// <returns>True, if specification was set.</returns>
		bool Set(T target, bool updateAppearances);
	}
}
