using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;
using LorsaRa.Data;
using CalreLor.Core.Report.LabelPrint.JScript;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace CalreLor.Core.Report.LabelPrint
{
    /// <summary>
    /// Lets the user choose a label printer and a material, then sends the given cabinet labels to
    /// the printer as one command script.
    /// </summary>
    public class LabelPrintViewModel : SimpleViewModelBase<object>, IHaveUserSettings
    {
        /// <summary>
        /// The materials.
        /// </summary>
        private Material[] _materials;
        /// <summary>
        /// Is loading the lists.
        /// </summary>
        private bool _isLoading;
        /// <summary>
        /// The printer name.
        /// </summary>
        private string _printerName;
        /// <summary>
        /// The selected material name.
        /// </summary>
        private string _selectedMaterialName;
        /// <summary>
        /// The selected material.
        /// </summary>
        private Material _selectedMaterial;
        /// <summary>
        /// The printed cabinet labels.
        /// </summary>
        private string[] _labels;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelPrintViewModel"/> class.
        /// </summary>
        /// <param name="labels">The printed cabinet labels.</param>
        public LabelPrintViewModel(string[] labels)
        {
            _labels = labels;
            // Setup returns at its first await, so user settings load before Materials arrive. The
            // saved material name is therefore applied later, when Materials is set.
            Setup();
            LorsaRa.Common.UserSettings.Helper.LoadUserSettings(this);
        }
        /// <summary>
        /// Gets a user-readable object ID that can be used for storing user settings.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id
        {
            get
            {
                // The id is a constant, so every instance shares one set of stored user settings.
                return nameof(LabelPrintViewModel);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is loading; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            private set
            {
                SetValue(nameof(IsLoading), _isLoading != value, value, ref _isLoading);
            }
        }
        /// <summary>
        /// Gets or sets the materials.
        /// </summary>
        /// <value>
        /// The materials.
        /// </value>
        public Material[] Materials
        {
            get
            {
                return _materials;
            }
            set
            {
                SetValue(nameof(Materials), _materials != value, value, ref _materials);
            }
        }
        /// <summary>
        /// Gets or sets the name of the printer.
        /// </summary>
        /// <value>
        /// The name of the printer.
        /// </value>
        public string PrinterName
        {
            get
            {
                return _printerName;
            }
            set
            {
                SetValue(nameof(PrinterName), _printerName != value, value, ref _printerName);
            }
        }
        /// <summary>
        /// Gets or sets the selected material.
        /// </summary>
        /// <value>
        /// The selected material.
        /// </value>
        public Material SelectedMaterial
        {
            get
            {
                return _selectedMaterial;
            }
            set
            {
                SetValue(nameof(SelectedMaterial), _selectedMaterial != value, value, ref _selectedMaterial);
            }
        }

        /// <summary>
        /// Gets the stored user settings.
        /// </summary>
        /// <param name="userSettings">User settings.</param>
        public void GetUserSettings(List<IUserSettings> userSettings)
        {
            // Empty values are not stored. When loading, they come back as null.
            if (!string.IsNullOrEmpty(PrinterName))
            {
                LorsaRa.Common.UserSettings.Helper.Add(userSettings, nameof(PrinterName), PrinterName);
            }

            if (SelectedMaterial != null)
            {
                LorsaRa.Common.UserSettings.Helper.Add(userSettings, "SelectedMaterialName", SelectedMaterial.Name);
            }
        }

        /// <summary>
        /// Processes the specified user settings.
        /// </summary>
        /// <param name="userSettings">The user settings.</param>
        public void ProcessUserSettings(IEnumerable<IUserSettings> userSettings)
        {
            PrinterName = LorsaRa.Common.UserSettings.Helper.GetSettingsValue<string>(userSettings, nameof(PrinterName), null);
            // The name is kept in a field because the materials may not be loaded yet.
            _selectedMaterialName = LorsaRa.Common.UserSettings.Helper.GetSettingsValue<string>(userSettings, "SelectedMaterialName", null);
            UpdateSelectedMaterial();
        }

        /// <summary>
        /// Clears this instance. Note: Not called by view model protocol, called by view after navigate back or forward.
        /// </summary>
        public override void Clear()
        {
            // Settings are stored before base.Clear runs, while PrinterName and SelectedMaterial
            // still hold the user's choice.
            LorsaRa.Common.UserSettings.Helper.StoreSettings(this);
            base.Clear();
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Materials))
            {
                // Loaded materials trigger the selection from the saved or default material name.
                UpdateSelectedMaterial();
            }
        }

        /// <summary>
        /// Inits the commands.
        /// </summary>
        protected override void InitCommands()
        {
            Commands.Add(Print, CanPrint, nameof(Print), new ResourceValue<string>("ReportPrint_PrintCommand").Current);
            LorsaRa.Common.MVVM.Helper.AddCancelCommand(Commands, OnCancel);
        }

        /// <summary>
        /// Called on cancel.
        /// </summary>
        private void OnCancel()
        {
            NavigateBack(false);
        }

        /// <summary>
        /// Determines whether this instance can print.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can print; otherwise, <c>false</c>.
        /// </returns>
        private bool CanPrint()
        {
            // Printing needs at least one label, a material and a printer name that is not blank.
            // The whitespace check alone already covers the empty case.
            return _labels?.Length > 0
                && SelectedMaterial != null
                && !string.IsNullOrEmpty(PrinterName)
                && !string.IsNullOrWhiteSpace(PrinterName);
        }

        /// <summary>
        /// Loads the label printer materials.
        /// </summary>
        /// <returns>The label printer materials.</returns>
        private Material[] LoadLabelPrinterMaterials()
        {
            try
            {
                using (var xmlDataSource = new CompressedXmlDataSource())
                {
                    xmlDataSource.Reader.Initializators.Add(reader =>
                    {
                        LorsaRa.Common.Helper.AddXMLBasicTypeDeserializators(reader.Version, reader.Activators, reader.XmlParsers);
                        LorsaRa.Common.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);
                        LorsaRa.Math.Helper.AddXMLActivators(reader.Version, reader.Activators, reader.XmlParsers);

                        Helper.AddXmlActivators(xmlDataSource.Reader);
                    });
                    // The materials file is read from the Data folder under the application
                    // folder.
                    xmlDataSource.FileName = Path.Combine(ApplicationInfo.Instance.Folder, "Data", "LabelPrinterMaterials.db");

                    return xmlDataSource.Query<Material>()
                        ?.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any load failure is logged and yields null. Materials then stays null, nothing
                // gets selected, and Print stays disabled.
                ApplicationLog.Instance.AddException(ex);
                return null;
            }
        }
        /// <summary>
        /// Print to selected printer.
        /// </summary>
        private void Print()
        {
            // These print settings are fixed: speed 150, tear-off mode, millimetres and a text
            // height of 3. Heat value and backfeed speed keep their default of 0.
            var settings = new Settings()
            {
                Heat = new Heat()
                {
                    Speed = 150
                },
                PrintOptions = new PrintOptions()
                {
                    TearOffMode = true
                },
                Material = SelectedMaterial,
                Measurement = Measurement.Milimeters,
                TextHeight = 3
            };

            // No job name is passed, so the job line is a bare "J".
            var script = JScriptBuilder.CreateScript(
                settings,
                null,
                _labels);

            // The send result is handed to NavigateBack.
            var result = RawPrintHelper.SendStringToPrinter(PrinterName, ResourceValue<string>.GetValue("PrintLabels"), script);

            NavigateBack(result);
        }


        /// <summary>
        /// Setups this instance.
        /// </summary>
        private async void Setup()
        {
            IsLoading = true;
            // The file is read on a worker thread. The await resumes on the captured context, so
            // Materials is set there.
            Materials = await System.Threading.Tasks.Task.Run(() => LoadLabelPrinterMaterials());
            IsLoading = false;
        }

        /// <summary>
        /// Updates the selected material from persisted settings.
        /// </summary>
        private void UpdateSelectedMaterial()
        {
            if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(Materials))
                return;

            // When no name was saved, this fixed material name is the default.
            if (string.IsNullOrEmpty(_selectedMaterialName))
                _selectedMaterialName = "TR_EML(20X8)R";

            // If no material has that name, SelectedMaterial becomes null and printing is
            // disabled.
            SelectedMaterial = Materials.FirstOrDefault(m => m.Name == _selectedMaterialName);
        }
    }
}
