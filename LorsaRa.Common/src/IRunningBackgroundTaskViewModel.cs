/*
 * Declares a view model for a running background task with a settable window title and icon.
 */
using LorsaRa.Common.MVVM;

namespace LorsaRa.Common
{
    public interface IRunningBackgroundTaskViewModel : IViewModel
    {
        string WindowTitle { get; set; }
        string WindowIcon { get; set; }
    }
}
