/*
 * Joins paging to a list view of T: the page's index range, page-local to global index conversion,
 * and jumping to the page holding an index or item.
 */
namespace LorsaRa.Common.Collections
{
	public interface IPagingList<T>
    : IPaging
    , IListView<T>
	{
    #region Properties

    int PageStartIndex { get; }
    int PageEndIndex { get; }

    #endregion

    #region Methods

    void GoToPageOfIndex(int globalIndex);
    void GoToPageOfItem(T item);
    int TranslateIndex(int index, bool fromPageSubset);
    int GetPageOfIndex(int globalIndex);
    bool IsValidPageIndex(int globalIndex);

    #endregion
  }
}
