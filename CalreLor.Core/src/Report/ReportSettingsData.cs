using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Reports;
using LorsaRa.Common.XML;
using CalreLor.Core.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreLor.Core.Report
{
    /// <summary>
    /// Class <see cref="ReportSettingsData"/>.
    /// </summary>
    /// <seealso cref="LorsaRa.Common.Reports.ReportSettingsData" />
    public class ReportSettingsData : LorsaRa.Common.Reports.ReportSettingsData
    {
        /// <summary>
        /// The type of the report.
        /// </summary>
        private ReportTemplateType _templateType;
        /// <summary>
        /// The items.
        /// </summary>
        private NotifyChangeList<Item> _items;
        /// <summary>
        /// The front view position font size.
        /// </summary>
        private double _frontViewPositionFontSize;

        /// <summary>
        /// Static constructor for the <see cref="ReportSettingsData"/> class.
        /// </summary>
        static ReportSettingsData()
        {
            // Each descriptor registers a property with the resource key used as its display name,
            // and then places it in the "ReportPageContentGroup" group. The descriptor has to
            // exist before its Metadata can be assigned a group.
            SchemeViewerDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("SchemeViewerData", true, false, new LorsaRa.Common.Collections.ResourceValue<string>(OnePoleScheme));
            LorsaRa.Common.Metadata.Group[SchemeViewerDataProperty.Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReportPageContentGroup");
            ThreePoleSchemeViewerDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("ThreePoleSchemeViewerData", true, false, new LorsaRa.Common.Collections.ResourceValue<string>(ThreePoleScheme));
            LorsaRa.Common.Metadata.Group[ThreePoleSchemeViewerDataProperty.Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReportPageContentGroup");
            ModelViewerDataProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>("ModelViewerData", true, false, new LorsaRa.Common.Collections.ResourceValue<string>(Model));
            LorsaRa.Common.Metadata.Group[ModelViewerDataProperty.Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReportPageContentGroup");
            // The template type is labelled with the generic "Type" resource, not a key named
            // after the property.
            TemplateTypeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(TemplateType), true, false, new LorsaRa.Common.Collections.ResourceValue<string>("Type"));
            FrontViewPositionFontSizeProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<ReportSettingsData>(nameof(FrontViewPositionFontSize), true, false, new LorsaRa.Common.Collections.ResourceValue<string>("FontSizeSelector_Size"));
            LorsaRa.Common.Metadata.Group[TemplateTypeProperty.Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReportPageContentGroup");
            LorsaRa.Common.Metadata.Group[FrontViewPositionFontSizeProperty.Metadata] = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReportPageContentGroup");
        }

        /// <summary>
        /// Format of items in report: Templatename - page name.
        /// </summary>
        public const string TitlePage = "TitlePage";
        /// <summary>
        /// The model page item.
        /// </summary>
        public const string Model = "Model";
        /// <summary>
        /// The universal page template item (single-pole).
        /// </summary>
        public const string OnePoleScheme = "OnePoleScheme";
        /// <summary>
        /// The triple-pole page item.
        /// </summary>
        public const string ThreePoleScheme = "ThreePoleScheme";
        /// <summary>
        /// The project specification item.
        /// </summary>
        public const string ProjectSpecification = "ProjectSpecification";
        /// <summary>
        /// The cabinet type plate item.
        /// </summary>
        public const string CabinetTypePlate = "CabinetTypePlate";
        /// <summary>
        /// The temperature calculation data item.
        /// </summary>
        public const string TemperatureCalculationData = "TemperatureCalculationData";
        /// <summary>
        /// The conformity certificate item.
        /// </summary>
        public const string ConformityCertificate = "ConformityCertificate";
        /// <summary>
        /// The components with positions item.
        /// </summary>
        public const string ComponentsWithPositions = "ComponentsWithPositions";
        /// <summary>
        /// The components positions table item.
        /// </summary>
        public const string PositionsTable = "PositionsTable";
        /// <summary>
        /// The scheme viewer data property.
        /// </summary>
        public static readonly IProperty SchemeViewerDataProperty;
        /// <summary>
        /// The three pole scheme viewer data property.
        /// </summary>
        public static readonly IProperty ThreePoleSchemeViewerDataProperty;
        /// <summary>
        /// The model viewer data property.
        /// </summary>
        public static readonly IProperty ModelViewerDataProperty;
        /// <summary>
        /// The template type property.
        /// </summary>
        public static readonly IProperty TemplateTypeProperty;
        /// <summary>
        /// The front view position font size property.
        /// </summary>
        public static readonly IProperty FrontViewPositionFontSizeProperty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportSettingsData"/> class.
        /// </summary>
        public ReportSettingsData()
        {
            // A new instance starts at 24 points. A deserialized instance instead falls back to
            // the global ReportSettings value when the data has no font size.
            _frontViewPositionFontSize = 24;
            // All ten pages are enabled by default.
            _items = CreateItems(true, true, true, true, true, true, true, true, true, true);
            // Items changes bubble up as changes of this object. This registration has to be
            // repeated whenever _items is replaced, as FillProperties does.
            RegisterSubChange(true, _items, "Items");
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public NotifyChangeList<Item> Items
        {
            get
            {
                return _items;
            }
        }

        /// <summary>
        /// Gets or sets the type of the template.
        /// </summary>
        /// <value>
        /// The type of the template.
        /// </value>
        public ReportTemplateType TemplateType
        {
            get
            {
                return _templateType;
            }
            set
            {
                // SetValue raises the change only when the value differs. That drives the
                // orientation switch in DoOnPropertyChanged.
                SetValue(nameof(TemplateType), _templateType != value, value, ref _templateType);
            }
        }
        /// <summary>
        /// Gets or sets the printed switch gear items.
        /// </summary>
        /// <value>
        /// The printed switch gear items.
        /// </value>
        public SwitchgearItem[] PrintedSwitchgearItems { get; set; }

        /// <summary>
        /// Gets or sets the font size of the front view position in points.
        /// </summary>
        /// <value>
        /// The font size of the front view position in points.
        /// </value>
        public double FrontViewPositionFontSize
        {
            get
            {
                return _frontViewPositionFontSize;
            }
            set
            {
                SetValue(nameof(FrontViewPositionFontSize), _frontViewPositionFontSize != value, value, ref _frontViewPositionFontSize, false);
            }
        }

        /// <summary>
        /// Gets a list of items that are available for this Object.
        /// </summary>
        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                foreach (var b in base.AvailableProperties)
                {
                    yield return b;
                }

                // TemplateType is always listed. The font size is listed only for Documentation
                // templates. DoOnPropertyChanged refreshes this list when the type changes.
                yield return TemplateTypeProperty;
                if (TemplateType == ReportTemplateType.Documentation)
                {
                    yield return FrontViewPositionFontSizeProperty;
                }
            }
        }

        /// <summary>
        /// Serialize the Object.
        /// </summary>
        /// <param name="data">Interface to an object serialization data store.</param>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddValueType(TemplateType, nameof(TemplateType));
            data.AddValueType(FrontViewPositionFontSize, nameof(FrontViewPositionFontSize));
            // This is stored under the name "Items". FillProperties reads the same name and
            // rebuilds the list from single flags when it is absent.
            data.AddArray(_items, nameof(Items), false, SerializationType.ResolvableObject);
        }

        /// <summary>
        /// Creates the items.
        /// </summary>
        /// <param name="printTitlePage">if set to <c>true</c> [print title page].</param>
        /// <param name="printModel">if set to <c>true</c> [print model].</param>
        /// <param name="printScheme">if set to <c>true</c> [print scheme].</param>
        /// <param name="printThreePoleScheme">if set to <c>true</c> [print three pole scheme].</param>
        /// <param name="printProjectSpecification">if set to <c>true</c> [print project specification].</param>
        /// <param name="printCabinetTypePlate">if set to <c>true</c> [print cabinet type plate].</param>
        /// <param name="printTemperatureCalculationData">if set to <c>true</c> [print temperature calculation data].</param>
        /// <param name="printConformityCertificate">if set to <c>true</c> [print conformity certificate].</param>
        /// <param name="printComponentsWithPositions">if set to <c>true</c> [print components with positions].</param>
        /// <param name="printPositionsTable">if set to <c>true</c> [print positions table].</param>
        /// <returns>The items.</returns>
        public static NotifyChangeList<Item> CreateItems(bool printTitlePage, bool printModel, bool printScheme, bool printThreePoleScheme, bool printProjectSpecification, bool printCabinetTypePlate, bool printTemperatureCalculationData, bool printConformityCertificate, bool printComponentsWithPositions, bool printPositionsTable)
        {
            // The list order (title page, specification, positions table, ...) differs from the
            // parameter order. Each entry is identified by its name constant, not its index.
            return new NotifyChangeList<Item>(new List<Item>
            {
                new Item(TitlePage, printTitlePage),
                new Item(ProjectSpecification, printProjectSpecification),
                new Item(PositionsTable, printPositionsTable),
                new Item(ComponentsWithPositions, printComponentsWithPositions),
                new Item(Model, printModel),
                new Item(ThreePoleScheme, printThreePoleScheme),
                new Item(OnePoleScheme, printScheme),
                new Item(TemperatureCalculationData, printTemperatureCalculationData),
                new Item(ConformityCertificate, printConformityCertificate),
                new Item(CabinetTypePlate, printCabinetTypePlate)
            }, true);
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

            // Choosing a template type forces the orientation: Documentation uses landscape and
            // TypeLabel uses portrait. Any other type keeps the current orientation.
            if (propertyName == nameof(TemplateType))
            {
                switch (TemplateType)
                {
                    case ReportTemplateType.Documentation:
                        PageOrientation = PageOrientation.Landscape;
                        break;
                    case ReportTemplateType.TypeLabel:
                        PageOrientation = PageOrientation.Portrait;
                        break;
                }
                NotifyAvailablePropertiesChanged();
            }
            else if (propertyName == nameof(AvailablePageSizes))
            {
                // When the page sizes become known, the first one whose name contains "A4"
                // (case-sensitive) is chosen. If none matches, PageSize is left unchanged.
                if (AvailablePageSizes != null)
                {
                    var size = AvailablePageSizes.FirstOrDefault(s => s.Name != null && s.Name.Contains("A4"));
                    if (size != null)
                    {
                        PageSize = size.Size;
                    }
                }
            }
        }

        /// <summary>
        /// Object activator.
        /// </summary>
        public class Activator : LorsaRa.Common.Reports.ReportSettingsData.Activator
        {
            /// <summary>
            /// Creates an object with default data values.
            /// </summary>
            /// <param name="data">Interface to an object deserialization data source.</param>
            /// <returns>The <see cref="object"/>.</returns>
            public override object CreateObject(IDeserializationData data)
            {
                // The constructor already builds and registers default items. FillProperties then
                // overwrites them with the stored ones.
                return new ReportSettingsData();
            }

            /// <summary>
            /// Updates the items properties data.
            /// </summary>
            /// <param name="data">Interface to an object deserialization data source.</param>
            /// <param name="item">The item.</param>
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                // A non-ReportSettingsData item gives null here, and the next line throws.
                var settings = item as ReportSettingsData;

                // A missing template type falls back to Documentation, and a missing font size falls
                // back to the current global setting.
                settings._templateType = data.GetPropertyValue(nameof(ReportSettingsData.TemplateType), ReportTemplateType.Documentation);
                settings._frontViewPositionFontSize = data.GetPropertyValue("FrontViewPositionFontSize", settings._frontViewPositionFontSize);
                settings._items = data.GetPropertyValue<NotifyChangeList<Item>>(nameof(ReportSettingsData.Items), null);
                // Data without an Items list is rebuilt from the single Print* flags. Each flag
                // that is missing counts as false, so such a page is not printed.
                if (settings._items == null)
                {
                    var printScheme = data.GetPropertyValue("PrintScheme", false);
                    var printThreePoleScheme = data.GetPropertyValue("PrintThreePoleScheme", false);
                    // The model page flag is read under the PrintModelExclusion name.
                    var printModel = data.GetPropertyValue("PrintModelExclusion", false);
                    var printTitlePage = data.GetPropertyValue("PrintTitlePage", false);
                    var printProjectSpecification = data.GetPropertyValue("PrintProjectSpecification", false);
                    var printTemperatureCalculationData = data.GetPropertyValue("PrintTemperatureCalculationData", false);
                    var printCabinetTypePlate = data.GetPropertyValue("PrintCabinetTypePlate", false);
                    var printComponentsWithPositions = data.GetPropertyValue("PrintComponentsWithPositions", false);
                    var printPositionsTable = data.GetPropertyValue("PrintPositionsTable", false);
                    var printConformityCertificate = data.GetPropertyValue("PrintConformityCertificate", false);
                    settings._items = CreateItems(printTitlePage, printModel, printScheme, printThreePoleScheme, printProjectSpecification, printCabinetTypePlate, printTemperatureCalculationData, printConformityCertificate, printComponentsWithPositions, printPositionsTable);
                }
                // The constructor registered the list that was just replaced, so the new list must
                // be registered again to report its changes.
                settings.RegisterSubChange(true, settings.Items, "Items");
            }
        }
    }
}
