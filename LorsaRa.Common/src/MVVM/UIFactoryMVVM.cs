/*
 * Factory that produces a value by showing a view model through NavigationService.Current and
 * reading the selection back from it. On a true result CreateObject stores the selection in
 * OldValue, saves the view model's user settings if it supports them, and clears the view model;
 * any other result clears it and throws UIFactoryCreateValueCanceledException.
 */
using LorsaRa.Common.Factories;
using LorsaRa.Common.UserSettings;

namespace LorsaRa.Common.MVVM
{
    public abstract class UIFactoryMVVM<VMT, T>: Factory<T>
        where VMT : IViewModel
    {
        public UIFactoryMVVM(string name, string description = null)
            :base(name, description)
        {

        }

        private T _oldValue;
        public T OldValue
        {
            get
            {
                return _oldValue;
            }
            set
            {
                SetValue(nameof(OldValue), value, ref _oldValue, false);
            }
        }


        public override T CreateObject()
        {
            var viewModel = CreateViewModel();
            
            // Only true counts as confirmation; false and null, which NavigateTo also returns when
            // no handler is registered, both cancel.
            bool? result = NavigationService.Current.NavigateTo(viewModel, false);

            if (result != null && result.Value == true)
            {
                _oldValue = GetSelectedObject(viewModel);
                StoreViewModelUserSettings(viewModel);
                viewModel.Clear();
                return _oldValue;
            }
            viewModel.Clear();
            throw new UIFactoryCreateValueCanceledException();
        }

        protected virtual void StoreViewModelUserSettings(VMT viewModel)
        {
            IHaveUserSettings vm = viewModel as IHaveUserSettings;
            if (vm == null)
                return;

            vm.StoreSettings();
        }

        protected abstract VMT CreateViewModel();

        protected abstract T GetSelectedObject(VMT viewModel);
    }
}
