/*
 * Combines IDependents<T> and IDependsOn<T> into one covariant interface.
 */
namespace LorsaRa.Common
{
	public interface IDependency<out T> : IDependents<T>, IDependsOn<T>
	{
	}
}
