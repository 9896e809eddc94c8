/*
 * Drives a wizard sub-page of CalculationViewModel that shows busbar products in a table with
 * columns for the product, used length and reduced power loss. The reduced power loss follows the
 * busbar's power loss, scaled by the share of its length that is used. Assigning Busbars moves the
 * change handler from the old array's items to the new ones and recomputes each new busbar first,
 * with the action stack suppressed. When a busbar's UsedLength changes, the handler clamps it or
 * recomputes the reduction, then asks the parent calculation to run again.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;
namespace CalreLor.Core.TemperatureCalculations
{
    public class BusbarsPage : SimpleWizardSubDataBase<CalculationViewModel>
    {
        /// <summary>
        /// Column descriptors in a fixed order: owner, used length, reduced power loss, then the
        /// empty column. The constructor sets column widths by index, so reordering the Add calls
        /// moves the widths with them.
        /// </summary>
        private ObservableCollectionEx<IProperty> _busbarProperties;
        private Product[] _busbars;
        private NotifyChangeList<Product> _selectedBusbars;

        /// <summary>
        /// Registers metadata under the "BusbarsTable" key: the name property's label becomes the
        /// "Product" resource, and the empty property is made writable and shows its editor
        /// directly.
        /// </summary>
        static BusbarsPage()
        {
            LorsaRa.Common.Metadata.Name.SetValue(LorsaRa.Data.ItemWithNameDescription.NameProperty.Metadata,
                LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Product"), null, "BusbarsTable");

            LorsaRa.Common.Metadata.IsReadOnly.SetValue(EmptyProperty.Instance.Metadata, false, 
                null, "BusbarsTable");
            LorsaRa.Common.Metadata.IsReadOnlyValue.SetValue(EmptyProperty.Instance.Metadata, false,
                null, "BusbarsTable");
            LorsaRa.Common.Metadata.IsReadOnlyValueAccess.SetValue(EmptyProperty.Instance.Metadata, false,
                null, "BusbarsTable");
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.ShowEditorDirectly.SetValue(EmptyProperty.Instance.Metadata, true,
                null, "BusbarsTable");

        }
        public BusbarsPage(CalculationViewModel data) : base(data)
        {
            _busbarProperties = new ObservableCollectionEx<IProperty>();
            Owner owner = new Owner();
            LorsaRa.Common.Metadata.Name[owner.Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Product")+"                     ";
            //to make name column wider
            LorsaRa.Common.Metadata.IsReadOnly[owner.Metadata] = true;
            _busbarProperties.Add(owner);
            _busbarProperties.Add(Helper.UsedLengthProperty.Property);
            _busbarProperties.Add(Helper.ReducedPowerLossProperty.Property);
            _busbarProperties.Add(EmptyProperty.Instance);


            // The first three columns size to their header text; the empty column sizes to its
            // cells.
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[_busbarProperties[0].Metadata] = System.Windows.Controls.DataGridLength.SizeToHeader;
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[_busbarProperties[1].Metadata] = System.Windows.Controls.DataGridLength.SizeToHeader;
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[_busbarProperties[2].Metadata] = System.Windows.Controls.DataGridLength.SizeToHeader;
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.PropertyTableColumnWidth[_busbarProperties[3].Metadata] = System.Windows.Controls.DataGridLength.SizeToCells;


            SelectedBusbars = new NotifyChangeList<Product>(false);
        }

        public ObservableCollectionEx<IProperty> BusbarProperties
        {
            get => _busbarProperties;
        }

        public Product[] Busbars
        {
            get => _busbars;
            // A change is raised only when a different array reference is assigned.
            // DoOnPropertyChanged then rewires the handlers, so assigning the same array again
            // does not recompute.
            set => SetValue(nameof(Busbars), _busbars != value, value, ref _busbars, true);
        }

        public NotifyChangeList<Product> SelectedBusbars
        {
            get => _selectedBusbars;
            set => SetValue(nameof(SelectedBusbars), _selectedBusbars != value, value, ref _selectedBusbars, true);
        }

        /// <summary>
        /// Setting Busbars to null through its setter lets DoOnPropertyChanged detach the handler
        /// from the previous items. The selection list is emptied in place rather than replaced.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Busbars = null;
            SelectedBusbars.Clear();
        }

        /// <summary>
        /// Writes ReducedPowerLossProperty from the busbar's power loss, used length and total
        /// length. A null busbar is ignored, and a zero power loss gives zero whatever the lengths.
        /// </summary>
        public static void RecomputeReducedPowerLoss(Product busbar)
        {
            if (busbar == null)
                return;

            double usedLength = LorsaRa.Common.Collections.Helper.Value<double>(busbar, Helper.UsedLengthProperty);
            double totalLength = LorsaRa.Products.Helper.Length(busbar);
            double powerLoss = LorsaRa.Common.Collections.Helper.Value<double>(busbar, Helper.PowerLossProperty);

            if (powerLoss == 0.0)
            {
                LorsaRa.Common.Collections.Helper.SetValue(busbar, Helper.ReducedPowerLossProperty, 0.0);
            }
            else
            {
                // The loss is scaled only when both lengths are positive: power loss 120, used
                // length 2 and total length 3 give 120 × 2 / 3 = 80. Otherwise the full loss is
                // kept, so a used length of 0 counts the whole busbar.
                if (usedLength > 0.0 && totalLength > 0.0)
                {
                    LorsaRa.Common.Collections.Helper.SetValue(busbar, Helper.ReducedPowerLossProperty, powerLoss * usedLength / totalLength);
                }
                else
                {
                    LorsaRa.Common.Collections.Helper.SetValue(busbar, Helper.ReducedPowerLossProperty, powerLoss);
                }
            }
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Busbars))
            {
                // Unsubscribing from the previous array stops busbars that have left the page from
                // triggering recalculation here.
                if (oldValue is Product[] oldArray)
                {
                    foreach (var busbar in oldArray)
                        busbar.PropertyChanged -= OnBusbarPropertyChanged;
                }
                if (newValue is Product[] newArray)
                {
                    //here subscribe events without transactions, so that all this data is not reinitialized
                    //OnModelChanged is invoked (transaction is insertered into stack)
                    //and all properties in the dialog should be updated
                    using (ParentData.Project.ActionStack.Suppress())
                    {
                        foreach (var busbar in newArray)
                        {
                            // Each busbar is recomputed before its handler is attached, so its
                            // reduced loss is already set when the table shows it.
                            RecomputeReducedPowerLoss(busbar);
                            busbar.PropertyChanged += OnBusbarPropertyChanged;
                        }
                    }
                }
            }
        }

        private void OnBusbarPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.SinglePropertyName() == "UsedLength")
            {
                var busbar = sender as Product;
                // A used length beyond the busbar's length is written back to the length, so
                // length 3 with 5 entered becomes 3; this write is not wrapped in Suppress.
                // Otherwise the reduction is recomputed without adding an action. Either way,
                // Calculate then runs if ParentData is not null.
                if ( LorsaRa.Common.Collections.Helper.Value<double>(busbar, Helper.UsedLengthProperty) 
                    > LorsaRa.Products.Helper.Length(busbar))
                {
                    LorsaRa.Common.Collections.Helper.SetValue(busbar, Helper.UsedLengthProperty, LorsaRa.Products.Helper.Length(busbar));
                }
                else
                {
                    //no transactions added here
                    using (ParentData.Project.ActionStack.Suppress())
                    {
                        RecomputeReducedPowerLoss(sender as Product);
                    }
                }

                //Updates the reduced power loss in fact
                ParentData?.CalculationData.Calculate();
            }
        }
    }
}
