/*
 * Holds a dialog for choosing a busbar length within an unused length, keeping Length and
 * ModulesCount in step at ModuleLength per module. Static property definitions describe the four
 * fields shown in the editor, with their formats and up/down editors. Changing either value
 * recomputes the other, and skip flags stop the two updates from feeding back into each other. The
 * dialog ends by add (true), by cancel (false) or by measure (false with MeasureLength set).
 * Callers must therefore check MeasureLength to tell measure apart from cancel.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using LorsaRa.UI.WPF.PropertyDefinitions;

namespace CalreLor.Core
{
    public class SetBusbarLengthViewModel : SimpleViewModelBase<string>
    {
        public static readonly IProperty LengthProperty;
        public static readonly IProperty AvailableLengthProperty;
        public static readonly IProperty CatalogNumberProperty;
        public static readonly IProperty ModulesCountProperty;

        /// <summary>
        /// Length of one module, through which Length and ModulesCount are converted into each
        /// other.
        /// </summary>
        public const double ModuleLength = 0.0175;

        private double _length;
        private double _availableLength;
        private int _modulesCount;
        /// <summary>
        /// Each flag is set while one of the pair is written from the other, so the resulting
        /// change notification does not write back.
        /// </summary>
        private bool _skipLengthChanged;
        private bool _skipModulesCountChanged;

        static SetBusbarLengthViewModel()
        {
            LengthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SetBusbarLengthViewModel>(nameof(SetBusbarLengthViewModel.Length),
                true, false, new ResourceValue<string>("Length"), null);

            // Length reuses the quality metadata of the product length property and is shown with
            // one decimal.
            LorsaRa.Common.Metadata.Quality[LengthProperty.Metadata] = LorsaRa.Common.Metadata.Quality[LorsaRa.Products.Helper.LengthProperty.Metadata];
            LorsaRa.Common.Metadata.NumberFormat[LengthProperty.Metadata] = "F1";
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.EditorTemplateAllocator[LengthProperty.Metadata] =
                i => LorsaRa.UI.WPF.PropertyDefinitions.Helper.CreateUpDownDoubleEditorTemplate(i, false);

            AvailableLengthProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SetBusbarLengthViewModel>(nameof(SetBusbarLengthViewModel.AvailableLength),
                true, true, new ResourceValue<string>("UnusedLength"), null);

            LorsaRa.Common.Metadata.Quality[AvailableLengthProperty.Metadata] = LorsaRa.Common.Metadata.Quality[LorsaRa.Products.Helper.LengthProperty.Metadata];
            LorsaRa.Common.Metadata.NumberFormat[AvailableLengthProperty.Metadata] = "F1";

            CatalogNumberProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SetBusbarLengthViewModel>(nameof(SetBusbarLengthViewModel.CatalogNumber),
                true, true, new ResourceValue<string>("Busbar"), null);

            ModulesCountProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<SetBusbarLengthViewModel>(nameof(SetBusbarLengthViewModel.ModulesCount),
                true, false, new ResourceValue<string>("ModulesCount"), null);

            LorsaRa.Common.Metadata.StepChange[ModulesCountProperty.Metadata] = 1d;
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.EditorTemplateAllocator[ModulesCountProperty.Metadata] =
                i => LorsaRa.UI.WPF.PropertyDefinitions.Helper.CreateUpDownIntEditorTemplate(i);
        }

        /// <summary>
        /// Requires a non-empty catalogNumber and an availableLength above zero; length itself is
        /// not checked. The fields are set directly, without notifications. The modules count is
        /// rounded up: a length of 0.05 gives 0.05 / 0.0175 ≈ 2.86, so 3 modules.
        /// </summary>
        public SetBusbarLengthViewModel(string catalogNumber, double availableLength, double length, string addCommandName)
            : base(catalogNumber)
        {
            catalogNumber.ValidateNonNullOrEmptyArgument(nameof(catalogNumber));
            availableLength.ValidateArgument(0, ComparisonOperators.Greater, nameof(availableLength));
            _availableLength = availableLength;

            _length = length;
            _modulesCount = (int)System.Math.Ceiling(length / ModuleLength);

            // The add command uses the caller-supplied addCommandName together with the OnCanAdd
            // check.
            Commands.Add(OnAdd, OnCanAdd, "Add", addCommandName);
        }

        public double Length
        {
            get => _length;
            set => SetValue(nameof(Length), _length != value, value, ref _length);
        }

        public double AvailableLength => _availableLength;

        public string CatalogNumber => Model;

        public IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                yield return CatalogNumberProperty;
                yield return AvailableLengthProperty;
                yield return LengthProperty;
                yield return ModulesCountProperty;
            }
        }

        public bool MeasureLength { get; set; }

        public int ModulesCount
        {
            get => _modulesCount;
            set => SetValue(nameof(ModulesCount), _modulesCount != value, value, ref _modulesCount);
        }

        protected override void InitCommands()
        {
            Commands.AddCancelCommand(OnCancel);
            Commands.Add(OnMeasure, null, "Measure", ResourceValue<string>.GetValue("Measure"));
            // Refreshing on Length changes makes OnCanAdd be rechecked as the length is edited.
            RefreshCommandsOnPropertyChange(nameof(SetBusbarLengthViewModel.Length));
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            switch (propertyName)
            {
                case nameof(Length):
                    if (!_skipLengthChanged)
                    {
                        // set modules count
                        _skipModulesCountChanged = true;
                        // Rounding up means a length of 0.05 gives 3 modules while Length stays
                        // 0.05. The skip flag stops this modules change from resetting Length to
                        // 0.0525.
                        ModulesCount = (int)System.Math.Ceiling(Length / ModuleLength);
                        _skipModulesCountChanged = false;
                    }
                    break;

                case nameof(ModulesCount):
                    if (!_skipModulesCountChanged)
                    {
                        // set length
                        _skipLengthChanged = true;
                        // Setting the count snaps Length to whole modules, so 4 modules gives
                        // 0.07. The skip flag stops that Length change from recomputing
                        // ModulesCount.
                        Length = ModulesCount * ModuleLength;
                        _skipLengthChanged = false;
                    }
                    break;
            }
        }

        private void OnAdd()
        {
            NavigateBack(true);
        }

        private bool OnCanAdd()
        {
            // A length of zero or below, or one beyond the unused length, keeps add disabled.
            return Length > 0 && Length <= AvailableLength;
        }

        private void OnCancel()
        {
            NavigateBack(false);
        }

        private void OnMeasure()
        {
            // The flag is set before navigating back, so the caller already sees it when the
            // dialog closes with false.
            MeasureLength = true;
            NavigateBack(false);
        }
    }
}
