/*
 * Ways a view can be shown: modal window, window or page.
 */
namespace LorsaRa.Common.MVVM
{
    public enum NavigationType
    {
        ModalWindow,
        Window,
        Page
    }
}
