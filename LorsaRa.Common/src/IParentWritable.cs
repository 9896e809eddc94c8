/*
 * Adds SetParent; removeFromOldParent defaults to true for callers that omit it.
 */
namespace LorsaRa.Common
{
	public interface IParentWritable<T> : IParent<T>
	{
        void SetParent(T parent, bool removeFromOldParent = true);
    }
}
