/*
 * View model that keeps a selection of properties from an observable list. The model is the full
 * list, PropertiesView is a collection view over it, and SelectedProperties holds the picked
 * entries. Select all fills the selection from the model and select none empties it. OK calls
 * NavigateBack with true and Cancel calls it with false.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    public class PropertiesSelectorViewModel : SimpleViewModelBase<ObservableCollection<IProperty>>
    {
        public PropertiesSelectorViewModel(ObservableCollection<IProperty> model)
            : base(model)
        {
            // The field is set directly rather than through the setter, so no change notification
            // is raised during construction; a null model leaves the view null.
            if (model != null)
                _propertiesView = Helper.CreateView(model, null, null, null, false, true, false, false);
        }

        protected override void OnModelChanged(ObservableCollection<IProperty> newValue, ObservableCollection<IProperty> oldValue)
        {
            base.OnModelChanged(newValue, oldValue);

            // Every model change builds a fresh view over the new list, and a null model clears
            // the view so it never wraps the detached list.
            if (newValue != null)
                PropertiesView = Helper.CreateView(newValue, null, null, null, false, true, false, true);
            else
                PropertiesView = null;
        }

        protected override void InitCommands()
        {
            // Each command gets its execute handler, an optional can-execute check, a key and a
            // display text read from resources under that same key; OK and Cancel have no check
            // and are always enabled.
            base.Commands.Add(OnSelectAll, OnCanSelectAll, "SelectAll", ResourceValue<string>.GetValue("SelectAll"));
            base.Commands.Add(OnSelectNone, OnCanSelectNone, "SelectNone", ResourceValue<string>.GetValue("SelectNone"));
            base.Commands.Add(OnOk, null, "OK", ResourceValue<string>.GetValue("OK"));
            base.Commands.Add(OnCancel, null, "Cancel", ResourceValue<string>.GetValue("Cancel"));
        }

        private bool OnCanSelectAll()
        {
            // Select all is enabled only when the model exists and holds at least one property.
            return !LorsaRa.Common.Collections.Helper.IsNullOrEmpty<IProperty>(Model);
        }

        private void OnSelectAll()
        {
            // The same SelectedProperties instance is filled, so anything bound to it keeps seeing
            // one collection.
            if (Model != null)
                LorsaRa.Common.Collections.Helper.SetFrom<IProperty>(SelectedProperties, Model);
        }

        private bool OnCanSelectNone()
        {
            // Select none is enabled only while at least one property is selected.
            return SelectedProperties.Count > 0;
        }

        private void OnSelectNone()
        {
            SelectedProperties.Clear();
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private void OnOk()
        {
            NavigateBack(true);
        }

        public ObservableCollection<IProperty> SelectedProperties =>
            _selectedProperties;

        public ICollectionView PropertiesView
        {
            get => _propertiesView;
            set => SetValue(nameof(PropertiesView), _propertiesView != value, value, ref _propertiesView);
        }

        private ICollectionView _propertiesView;
        /// <summary>
        /// Created once and never reassigned, which is why SelectedProperties needs no change
        /// notification.
        /// </summary>
        private ObservableCollection<IProperty> _selectedProperties =
            new ObservableCollection<IProperty>();
    }
}
