/*
 * Extends ICommand with an execution that returns an awaitable Task.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace LorsaRa.Common.MVVM
{
    public interface IRelayCommand : ICommand
    {
        Task ExecuteTask(object parameter);
    }
}
