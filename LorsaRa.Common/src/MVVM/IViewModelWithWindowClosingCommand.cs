/*
 * Exposes a command taking CancelEventArgs, whose Cancel flag can stop a window closing.
 */
using System.ComponentModel;

namespace LorsaRa.Common.MVVM
{
    public interface IViewModelWithWindowClosingCommand
    {
        RelayCommand<CancelEventArgs> WindowClosingCommand { get; }
    }
}
