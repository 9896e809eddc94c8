/*
 * Declares a view model that can get and set an untyped view host.
 */
namespace LorsaRa.Common.MVVM
{
    public interface IViewModelWithViewHost : IViewModel
    {
        object ViewHost { get; set; }
    }
}
