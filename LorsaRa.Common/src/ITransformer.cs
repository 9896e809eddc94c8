/*
 * Converts one item of a source type into a target type.
 */
namespace LorsaRa.Common
{
	public interface ITransformer<TSource, TTarget>
	{
    #region Methods

    TTarget Transform(TSource item);

    #endregion
  }
}
