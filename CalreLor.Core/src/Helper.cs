/*
 * Declares shared state for the static Helper class: dynamic property handles, WPF value
 * converters, equality and ordering comparers, string and size constants, brushes and a pen,
 * validation rules and component resource keys. Only four dynamic properties are registered here
 * through DynamicProperty.Register, each with a name, a default value and a third argument of
 * true. Every other non-constant field in this part has no initializer. As fields of a static
 * class, they are process-wide values shared by every caller, and those not marked readonly can be
 * reassigned by any code at any time.
 */
using LorsaRa;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.IO;
using LorsaRa.Common.Text;
using LorsaRa.Common.WPF;
using LorsaRa.Data;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Panel = System.Windows.Controls.Panel;
using Path = System.IO.Path;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;

namespace CalreLor.Core
{
    public static partial class Helper
    {
        /// <summary>
        /// These DynamicProperty handles have no initializer, so each reads as null until some code
        /// assigns it. Being public, static and not readonly, any assembly that references this one
        /// can also replace a handle later. Code that reads or writes through one of these handles
        /// should expect it to depend on that assignment having happened first.
        /// </summary>
        public static DynamicProperty NameProperty;
        public static DynamicProperty ContactPersonProperty;
        public static DynamicProperty AddressProperty;
        public static DynamicProperty PhoneNumberProperty;
        public static DynamicProperty EmailProperty;
        public static DynamicProperty WebSiteProperty;
        public static DynamicProperty VATRegistrationNumberProperty;
        public static DynamicProperty CompanyRegistrationNumberProperty;
        public static DynamicProperty LogoProperty;
        public static DynamicProperty AntialiasingProperty;
        public static DynamicProperty PageBorderSizeProperty;
        public static DynamicProperty SchemeBackgroundColorProperty;
        public static DynamicProperty SchemeShowGridProperty;
        public static DynamicProperty SchemeGridLinesColorProperty;
        public static DynamicProperty SchemeGridStepProperty;
        public static DynamicProperty ModelBackgroundColorProperty;
        public static DynamicProperty ModelShowGridProperty;
        public static DynamicProperty ModelGridLinesColorProperty;
        public static DynamicProperty ModelGridStepProperty;
        public static DynamicProperty ProxyConfigurationProperty;
        public static DynamicProperty AutoDownloadSymbolsProperty;
        public static DynamicProperty LoginDataProperty;
        public static DynamicProperty SaveReminderDelayProperty;
        public static DynamicProperty ComponentVerticalDeploymentDirectionProperty;
        public static DynamicProperty ComponentHorizontalDeploymentDirectionProperty;
        public static DynamicProperty KeyboardShortCutsProperty;
        public static DynamicProperty AutomaticSchemeDrawingProperty;
        public static DynamicProperty PositionPrefixProperty;
        public static DynamicProperty EanCodeProperty;
        public static DynamicProperty ProductGroupProperty;
        public static DynamicProperty CatalogNumberProperty;
        public static DynamicProperty TalratixIdProperty;
        public static DynamicProperty PowerLossProperty;
        public static DynamicProperty IsFavoritedProperty;
        public static DynamicProperty DiameterProperty;
        public static DynamicProperty CrossSectionProperty;
        public static DynamicProperty MainFuseCurrentProperty;
        public static DynamicProperty MaxAmbientTemperatureProperty;
        public static DynamicProperty MinAmbientTemperatureProperty;
        public static DynamicProperty CUWeightPerMeterProperty;
        public static DynamicProperty CUWeightProperty;
        public static DynamicProperty ALWeightProperty;
        public static DynamicProperty ElectricDescriptionProperty;
        public static DynamicProperty ComponentsSetProperty;
        public static DynamicProperty MandatoryAccessoriesProperty;
        public static DynamicProperty MandatoryAccessoryOwnerProperty;
        public static DynamicProperty IsComponentProperty;
        public static DynamicProperty ProductionDateProperty;
        public static DynamicProperty CheckDateProperty;
        public static DynamicProperty VoltageSystemProperty;
        public static DynamicProperty PhaseCountProperty;
        public static DynamicProperty ControlVoltageACProperty;
        public static DynamicProperty ControlVoltageDCProperty;
        public static DynamicProperty NormListProperty;
        public static DynamicProperty EMVNormProperty;
        public static DynamicProperty ProtectionClassProperty;
        public static DynamicProperty UsedLengthProperty;
        public static DynamicProperty ReducedPowerLossProperty;
        public static DynamicProperty ProductTypeProperty;
        public static DynamicProperty MemoOwnerProperty;
        public static DynamicProperty ContactTableOwnerProperty;
        public static DynamicProperty CoolingPowerForIP54Property;
        public static DynamicProperty CoolingPowerForIP55Property;
        public static DynamicProperty AirVolumeFlowIP54Property;
        public static DynamicProperty AirVolumeFlowIP55Property;
        public static DynamicProperty ModelCameraProperty;
        public static DynamicProperty OnePoleSchemeCameraProperty;
        public static DynamicProperty ThreePoleSchemeCameraProperty;
        public static DynamicProperty IsEmptyProductProperty;
        public static DynamicProperty SourceFileCheckSumProperty;
        public static DynamicProperty ComponentPlaceHoldersProperty;
        public static DynamicProperty ComponentPositionsCountProperty;
        public static DynamicProperty UsedComponentPositionsCountProperty;
        public static DynamicProperty IsOverheatedProperty;
        public static DynamicProperty PositionProperty;
        public static DynamicProperty PoleCountProperty;
        public static DynamicProperty CabinetAvailablePositionsProperty;
        public static DynamicProperty OldCabinetCornerProperty;
        public static DynamicProperty SelectivityProperty;
        public static DynamicProperty OrderNumberProperty;
        public static DynamicProperty DeliveryAddressProperty;
        public static DynamicProperty DeliveryAddressContactPersonProperty;
        public static DynamicProperty DeliveryAddressPhoneNumberProperty;
        public static DynamicProperty TmpSchemeSceneProperty;
        public static DynamicProperty TmpThreeLineSchemeSceneProperty;
        public static DynamicProperty TmpFrontViewSceneProperty;
        public static DynamicProperty BackupFileNameProperty;
        /// <summary>
        /// A null default carries no type, so the explicit ProductType[] type argument is what
        /// fixes this property's value type.
        /// </summary>
        public static DynamicProperty PositionsTableProductTypesProperty = DynamicProperty.Register<ProductType[]>("PositionsTableProductTypes", null, true);
        /// <summary>
        /// The default ordering of the positions table is Report.PositionTableOrder.Alphabetical,
        /// taken from a nested type of Report.
        /// </summary>
        public static DynamicProperty PositionsTableProductOrderProperty = DynamicProperty.Register("PositionsTableProductOrder", Report.PositionTableOrder.Alphabetical, true);
        /// <summary>
        /// The front view defaults to portrait orientation, using the page orientation enum from
        /// LorsaRa.Common.Reports rather than a WPF or OpenXml type of a similar name.
        /// </summary>
        public static DynamicProperty FrontViewOrientationProperty = DynamicProperty.Register("FrontViewOrientation", LorsaRa.Common.Reports.PageOrientation.Portrait, true);
        /// <summary>
        /// Unlike the registered properties around it, this handle has no initializer and stays
        /// null until assigned.
        /// </summary>
        public static DynamicProperty PhaseWireTagProperty;
        /// <summary>
        /// The selectivity check during scheme generation defaults to enabled.
        /// </summary>
        public static DynamicProperty CheckSelectivityWhenGeneratingSchemeProperty = DynamicProperty.Register("CheckSelectivityWhenGeneratingScheme", true, true);

        /// <summary>
        /// The IMultiValueConverter fields take several bound values at once, as with a WPF
        /// MultiBinding, while the IValueConverter fields take a single value. All are readonly, so
        /// they can be set only while Helper is being initialized and are fixed references
        /// afterwards.
        /// </summary>
        public static readonly IValueConverter FontStyleConverter;
        public static readonly IValueConverter FontWeightConverter;
        public static readonly IMultiValueConverter ProjectHeaderConverter;
        public static readonly IValueConverter ProjectViewConverter;
        public static readonly IMultiValueConverter ItemContentVisibilityConverter;
        public static readonly IMultiValueConverter SwitchgearItemItemsConverter;
        public static readonly IValueConverter ImageAppearanceConverter;
        public static readonly IValueConverter PageBordersReportSceneConverter;
        public static readonly IValueConverter EnclosureTitleConverter;

        /// <summary>
        /// This comparer is typed over Product, unlike the two DynamicProperties comparers, so only
        /// products can be passed to it. Being non-readonly, it can be swapped at runtime, which
        /// changes every later comparison that reads this field.
        /// </summary>
        public static IEqualityComparer<Product> PositionPrefixComparer;
        /// <summary>
        /// This comparer and the TalratixId comparer take DynamicProperties rather than Product, so
        /// they also apply to property bags that are not products.
        /// </summary>
        public static IEqualityComparer<DynamicProperties> CatalogNumberAndIsComponentComparer;
        /// <summary>
        /// Both of these comparers also take Product rather than DynamicProperties.
        /// </summary>
        public static IEqualityComparer<Product> CatalogNumberAndIsComponentAndNameComparer;
        public static IEqualityComparer<Product> CatalogNumberAndIsComponentAndNameAndIsVentilationOrHeatingComparer;
        public static IEqualityComparer<DynamicProperties> TalratixIdComparer;

        /// <summary>
        /// As const strings, these tag values are copied into calling assemblies at compile time.
        /// If one changes, those callers must be recompiled or they keep the old value.
        /// </summary>
        public const string SymbolTag = "SYMBOL";
        public const string DescriptionTag = "DESCRIPTION";

        /// <summary>
        /// The readonly modifier fixes only the reference. A SolidColorBrush or Pen that has not
        /// been frozen can still have its Color or Brush changed, and that change would show
        /// wherever the shared instance is used.
        /// </summary>
        public static readonly SolidColorBrush CalreLortBlue;
        public static readonly SolidColorBrush CalreLortDarkBlue;
        public static readonly SolidColorBrush CalreLortGray;
        public static readonly SolidColorBrush CalreLorHighlightBlue;
        public static readonly SolidColorBrush CalreLorHighlightBlueBackground;
        public static readonly Pen DragDropPen;

        /// <summary>
        /// These are compile-time constants, so they are copied into callers in the same way as the
        /// tag strings. With these values, the placeholder height is about 2.57 times the default
        /// component width, since 0.045 / 0.0175 ≈ 2.571.
        /// </summary>
        public const double ComponentPlaceHolderHeight = 0.045;
        public const double DefaultComponentWidth = 0.0175;

        /// <summary>
        /// Compile-time string constant, also copied into callers when they are built.
        /// </summary>
        public const string PreviewNodeTag = "PreviewNode";

        /// <summary>
        /// This comparer orders scene nodes of a two-dimensional scene, since nodes are typed over
        /// Vector2. It is mutable and shared, so replacing it affects every caller that sorts with
        /// it.
        /// </summary>
        public static IComparer<ISceneNode<Vector2>> SceneNodePositionComparer;

        /// <summary>
        /// There is one rule for double input and one for int input, because RangeValidationRule is
        /// generic over the value type. Both are readonly after Helper is initialized.
        /// </summary>
        public static readonly RangeValidationRule<double> GreaterThanZeroValidationRule;
        public static readonly RangeValidationRule<int> GreaterThanZeroIntValidationRule;

        /// <summary>
        /// A ComponentResourceKey pairs a type with an id, so these keys stay distinct from
        /// resources with the same id that come from other assemblies' theme dictionaries. They are
        /// readonly and cannot be reassigned after Helper is initialized.
        /// </summary>
        public static readonly ComponentResourceKey RecentProjectsMenuItemContainerStyleKey;
        public static readonly ComponentResourceKey InfoButtonStyleKey;
        public static readonly ComponentResourceKey LoginDataPropertyTemplateKey;

    }
}
