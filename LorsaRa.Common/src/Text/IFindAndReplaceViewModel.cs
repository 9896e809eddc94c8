/*
 * Declares a window view model holding the search text, the replacement text, the matching result,
 * the service that does the work, a listener, and a way to cancel searching.
 */
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Services;

namespace LorsaRa.Common.Text
{
    public interface IFindAndReplaceViewModel : IWindowViewModelBase
    {
        IFindAndReplaceService FindAndReplaceService { get; }

        IFindAndReplaceListener Listener { get; set; }

        string ReplacementText { get; set; }
        Collections.IListWithCurrent<IMatchingItem> Result { get; }
        string Text { get; set; }
        void CancelSearching();
    }
}
