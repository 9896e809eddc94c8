/*
 * Declares callbacks for a view model navigated to or away from, and the keyed parameters it
 * receives on arrival.
 */
namespace LorsaRa.Common.MVVM
{
    public interface INavigationAware
    {
        void OnNavigatedTo(INavigationParameters parameters);
        void OnNavigatedFrom();
    }

    public interface INavigationParameters
    {
        object this[string key] { get; }
        T TryGet<T>(string key);
    }
}
