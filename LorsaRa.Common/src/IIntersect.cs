/*
 * Intersects an item with another of the same type and returns the result.
 */
namespace LorsaRa.Common
{
  public interface IIntersect<T>
  {
    #region Methods

    T IntersectWith(T item);

    #endregion
  }
}
