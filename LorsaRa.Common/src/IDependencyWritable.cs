/*
 * The self-referencing constraint ties W to this interface; it adds and removes dependents and
 * dependencies.
 */
namespace LorsaRa.Common
{
	public interface IDependencyWritable<out R, in W> : IDependency<R>, IDependents<R>, IDependsOn<R> where W : IDependencyWritable<R, W>
	{
		void AddDependent(W dependent);

		void AddDependsOn(W dependsOn);

		void RemoveDependent(W dependent);

		void RemoveDependsOn(W dependsOn);
	}
}
