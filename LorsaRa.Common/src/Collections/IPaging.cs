/*
 * Paging state that raises property-change notifications: current page, PageUI, page size and
 * count, and navigation by the Pages enum.
 */
using System.ComponentModel;

namespace LorsaRa.Common.Collections
{
	public interface IPaging: INotifyPropertyChanged
	{
    #region Properties

    int Page { get; set; }
    int PageUI { get; set; }
    int PageSize { get; set; }
    int PageCount { get; set; }

    #endregion

    #region Methods

    void GoToPage(Pages page);

    #endregion
  }

  public enum Pages: byte { Current = 1, First = 2, Previous = 3, Next = 4, Last = 5 }
}
