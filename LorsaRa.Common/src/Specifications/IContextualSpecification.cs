using LorsaRa.Common.Contexts;

namespace LorsaRa.Common.Specifications
{
	/// <summary>
	/// Specification whose contexts can be swapped, e.g. by a contextual condition.
	/// </summary>
	public interface IContextualSpecification<T> : IHaveContextsWritable<T>
	{
	}
}
