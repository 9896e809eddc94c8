/*
 * Dialog view model for setting up the positions table: which product types to include and how
 * components are ordered. The constructor takes the types on offer, the current selection and the
 * current order. After NavigateBack(true), the caller reads SelectedProductTypes and
 * ComponentOrder. SaveAndClose is available only while at least one type is selected.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using System;
using System.Linq;

namespace CalreLor.Core.Report
{
    public class PositionsTableViewModel : WindowViewModelBase<object>
    {
        public PositionsTableViewModel(ProductType[] availableProductTypes, ProductType[] selectedProductTypes, PositionTableOrder componentOrder)
        {
            ValidationHelper.ValidateNonNullArgument(availableProductTypes, nameof(availableProductTypes));
            WindowTitle = ResourceValue<string>.GetValue("Export");
            _componentOrder = componentOrder;
            AllProductTypes = availableProductTypes;
            // A null selection means nothing has been stored yet, so every available type starts
            // selected. Both branches copy into a new list through ToList, so edits in the dialog
            // leave the caller's arrays unchanged.
            if (selectedProductTypes == null)
            {
                this.SelectedProductTypes = new NotifyChangeList<ProductType>(AllProductTypes.ToList());
            }
            else
            {
                this.SelectedProductTypes = new NotifyChangeList<ProductType>(selectedProductTypes.ToList());
            }
        }

        private PositionTableOrder _componentOrder;

        public NotifyChangeList<ProductType> SelectedProductTypes { get; }

        public ProductType[] AllProductTypes { get; }

        public PositionTableOrder ComponentOrder
        {
            get
            {
                return _componentOrder;
            }
            set
            {
                SetValue(nameof(ComponentOrder), _componentOrder != value, value, ref _componentOrder);
            }
        }
        public PositionTableOrder[] ComponentOrderOptions
        {
            get
            {
                // Lists every defined PositionTableOrder value, in the order Enum.GetValues
                // returns them (sorted by underlying value).
                return Enum.GetValues(typeof(PositionTableOrder)).OfType<PositionTableOrder>().ToArray();
            }
        }

        protected override void InitCommands()
        {
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);
            Commands.Add(OnSaveAndClose, OnCanSaveAndClose, "SaveAndClose", LorsaRa.Common.Collections.ResourceValue<string>.GetValue("SaveAndClose"));
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private void OnSaveAndClose()
        {
            NavigateBack(true);
        }

        private bool OnCanSaveAndClose()
        {
            // An empty selection would save a table with no types, so the command stays disabled
            // until at least one type is selected.
            return this.SelectedProductTypes.Count > 0;
        }
    }
}
