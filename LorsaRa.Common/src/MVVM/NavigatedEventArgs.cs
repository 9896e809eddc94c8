/*
 * Event data holding a view model and a nullable bool result, both fixed at construction.
 */
using System;

namespace LorsaRa.Common.MVVM
{
    public class NavigatedEventArgs : EventArgs
    {
        public NavigatedEventArgs(IViewModel viewModel, bool? result)
        {
            ViewModel = viewModel;
            Result = result;
        }
        public IViewModel ViewModel { get; }
        public bool? Result { get; }
    }
}
