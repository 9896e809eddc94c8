/*
 * A window over T items set by start and end indexes or by start and count, with flat indexes
 * alongside and a reset.
 */
namespace LorsaRa.Common.Collections
{
  public interface ISubsetListBase<T>
  {
    #region Properties

    int TStartIndex { get; set; }
    int TEndIndex { get; set; }
    int FlatStartIndex { get; }
    int FlatEndIndex { get; }
    int SubsetCount { get; set; }

    int TCount { get; }

    #endregion

    #region Methods

    void ResetSubset();
    void SetSubsetIndex(int startIndex, int endIndex);
    void SetSubsetCount(int startIndex, int subsetCount);

    #endregion
  }
}
