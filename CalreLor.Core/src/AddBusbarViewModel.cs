/*
 * Drives a dialog that asks how long a busbar should be, with a catalog number string as its
 * model. The static constructor defines three property descriptors (catalog number, unused length
 * and length). The two length descriptors borrow their quality metadata from the product length
 * property and are formatted to one decimal. The user edits Length, which is checked against the
 * fixed AvailableLength. Add closes the dialog with true. Cancel and Measure both close with
 * false, so a caller must read MeasureLength to tell a measure request from a plain cancel.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.UI.WPF.PropertyDefinitions;
using LorsaRa.Products;
using System.Collections.Generic;
using LorsaRa.Common;
using Metadata = LorsaRa.Common.Metadata;

namespace CalreLor.Core
{
    public class AddBusbarViewModel : SimpleViewModelBase<string>
    {
        /// <summary>
        /// Definition of the Length property.
        /// </summary>
        public static readonly IProperty LengthProperty;
        /// <summary>
        /// Definition of the AvailableLength property.
        /// </summary>
        public static readonly IProperty AvailableLengthProperty;
        /// <summary>
        /// Definition of the CatalogNumber property.
        /// </summary>
        public static readonly IProperty CatalogNumberProperty;

        private double _length;
        private double _availableLength;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static AddBusbarViewModel()
        {
            // Length gets false as its second flag, while the other two descriptors get true,
            // true. It is also the only descriptor given an editor template, an up-down double
            // editor.
            LengthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<AddBusbarViewModel>("Length", 
                true, false, new ResourceValue<string>("Length"), null);
            // Reuses the quality metadata of the product length property, so this length is
            // treated with the same quality as product lengths.
            Metadata.Quality[LengthProperty.Metadata] = Metadata.Quality[LorsaRa.Products.Helper.LengthProperty.Metadata];
            // The standard fixed-point format with one decimal, so 12.345 is shown as 12.3.
            Metadata.NumberFormat[LengthProperty.Metadata] = "F1";
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.EditorTemplateAllocator[LengthProperty.Metadata] = (i) => LorsaRa.UI.WPF.PropertyDefinitions.Helper.CreateUpDownDoubleEditorTemplate(i, false);

            AvailableLengthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<AddBusbarViewModel>("AvailableLength", 
                true, true, new ResourceValue<string>("UnusedLength"), null);
            Metadata.Quality[AvailableLengthProperty.Metadata] = Metadata.Quality[LorsaRa.Products.Helper.LengthProperty.Metadata];
            Metadata.NumberFormat[AvailableLengthProperty.Metadata] = "F1";

            CatalogNumberProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<AddBusbarViewModel>("CatalogNumber", 
                true, true, new ResourceValue<string>("Busbar"), null);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AddBusbarViewModel(string catalogNumber, double availableLength, double length) : 
            base(catalogNumber)
        {
            ValidationHelper.ValidateNonNullOrEmptyArgument(catalogNumber, nameof(catalogNumber));
            // Only availableLength must be zero or more; length is not checked here, but a zero or
            // negative length keeps Add disabled through OnCanAdd.
            ValidationHelper.ValidateArgument<double>(availableLength, 0, ComparisonOperators.GreaterOrEqualThan, nameof(availableLength));

            // Set available length
            _availableLength = availableLength;
            _length = length;
        }

        /// <summary>
        /// Gets or sets the length of the busbar.
        /// </summary>
        public double Length
        {
            get { return _length; }
            set 
            {
                // The change flag holds back notifications when the same value is assigned again.
                SetValue(nameof(Length), _length != value, value, ref _length, true); 
            }
        }

        /// <summary>
        /// Gets the free available space on the pole panel.
        /// </summary>
        public double AvailableLength
        {
            get { return _availableLength; }
        }

        /// <summary>
        /// Gets the catalog number of the product (model of the view-model).
        /// </summary>
        public string CatalogNumber
        {
            // The catalog number is the model string passed to the base constructor.
            get { return Model; }
        }

        /// <summary>
        /// Gets the set of available properties.
        /// </summary>
        public IEnumerable<IProperty> AvailableProperties
        {
            get 
            {
                // The yield order sets the order in which the properties are listed: catalog
                // number, then unused length, then length.
                yield return CatalogNumberProperty;
                yield return AvailableLengthProperty;
                yield return LengthProperty;
            }
        }

        /// <summary>
        /// Set to true only by OnMeasure, and never reset in this class.
        /// </summary>
        public bool MeasureLength
        {
            get;
            set;
        }

        #region Overrides

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.AddAddCommand(OnAdd, OnCanAdd);
            Commands.AddCancelCommand(OnCancel);
            Commands.Add(OnMeasure, null, "Measure", ResourceValue<string>.GetValue("Measure"));

            // Add's availability depends on Length, so commands must be re-evaluated whenever
            // Length changes.
            RefreshCommandsOnPropertyChange("Length");
        }

        #endregion

        #region Command Methods

        private void OnAdd()
        {
            NavigateBack(true);
        }

        private bool OnCanAdd()
        {
            // With AvailableLength 500, a Length of 500 enables Add, while 0 or 600 disables it,
            // and so does NaN, because both comparisons are false.
            return Length > 0 && Length <= AvailableLength;
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private void OnMeasure()
        {
            MeasureLength = true;
            // Closes as not added; the true MeasureLength is the only thing that tells this apart
            // from OnCancel.
            NavigateBack(false);
        }
        #endregion

    }
}
