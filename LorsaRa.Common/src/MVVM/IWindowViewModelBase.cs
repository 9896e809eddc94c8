/*
 * Declares a view model that carries a settable window title and icon.
 */
namespace LorsaRa.Common.MVVM
{
    public interface IWindowViewModelBase : IViewModel
    {
        string WindowIcon { get; set; }
        string WindowTitle { get; set; }
    }
}
