/*
 * Runs a dialog where the user picks optional accessories from the offered array. It closes
 * through NavigateBack with true for add or false for cancel. Replacing the offered array empties
 * the current selection. The add command is enabled only while at least one product is selected.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;

namespace CalreLor.Core
{
    public class AccessoriesViewModel : WindowViewModelBase<object>
    {
        private Product[] _availableAccessories;

        public AccessoriesViewModel()
        {
            WindowTitle = ResourceValue<string>.GetValue("SelectOptionalAccessories");
            SelectedAccessories = new NotifyChangeList<Product>(false);
        }

        public Product[] AvailableAccessories
        {
            get => _availableAccessories;
            set => SetValue(nameof(AvailableAccessories), _availableAccessories != value, value, ref _availableAccessories);
        }

        public NotifyChangeList<Product> SelectedAccessories { get; }

        protected override void InitCommands()
        {
            Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("AddWithoutAccessories"));
            Commands.Add(OnAdd, OnCanAdd, "Add", ResourceValue<string>.GetValue("AddWithAccessories"));
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Clearing after base handling drops any selected products that may no longer be among
            // the newly offered ones.
            if (propertyName == nameof(AvailableAccessories))
                SelectedAccessories.Clear();
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private bool OnCanAdd()
        {
            return !SelectedAccessories.IsNullOrEmpty();
        }

        private void OnAdd()
        {
            NavigateBack(true);
        }
    }
}
