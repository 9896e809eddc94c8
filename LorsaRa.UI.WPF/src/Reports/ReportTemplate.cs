/*
 * Lays out a printable report page as a WPF control and paginates its flow content. Border
 * elements are docked around a DocumentPageView that displays one page of a FlowDocument, while
 * optional foreground and background elements sit in the control's XAML. The nested Paginator
 * measures the control to find how much space is left for flow text, paginates the FlowDocument
 * into that area, and hands the whole control out as each DocumentPage after switching the
 * displayed flow page. Page size, margin and the control's Width/Height are kept in step through
 * property callbacks guarded by a shared flag. On each page switch, report controls on the old
 * page are notified and released, and those on the new page are collected and notified, along with
 * the data contexts found on that page.
 */
namespace LorsaRa.UI.WPF.Reports
{
    using LorsaRa.Common;
    using LorsaRa.Common.Collections;
    using LorsaRa.Common.Reports;
    using LorsaRa.Common.WPF;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Markup;

    [ContentProperty("FlowContent")]
    public partial class ReportTemplate : UserControl, IDocumentPaginatorSource, IDisposable
    {
        #region constructors
        public ReportTemplate()
        {
            // The control registers itself as the "Template" resource before InitializeComponent,
            // so markup loaded there can refer to it by that key.
            Resources.Add("Template", this);
            InitializeComponent();
            // The border list, flow page view and control list must exist before FillPagePanel,
            // which adds the border elements and the flow page to the panel.
            this._pageBorderList = new NotifyChangeList<UIElement>(false);
            this._pageBorderList.CollectionChanged += OnPageBorderItemsCollectionChanged;
            this._flowContentPage = new DocumentPageView();
            // The page view shows the flow page whose number equals this control's PageIndex, so
            // changing PageIndex or PageNumber switches the displayed text.
            this._flowContentPage.SetBinding(DocumentPageView.PageNumberProperty, new Binding("PageIndex") { Source = this });
            this._reportControls = new List<IReportControl>();
            FillPagePanel();
            // The paginator is created after FillPagePanel, so the UpdateFlowContentPageSize call
            // made inside FillPagePanel returns early at that point.
            this._documentPaginator = new Paginator(this);
            var type = this.GetType();
            // Width and Height changes are watched so that a direct resize of the control is
            // turned back into a new PageSize; Dispose removes these handlers.
            DependencyPropertyDescriptor.FromProperty(FrameworkElement.WidthProperty, type).AddValueChanged(this, OnWidthHeightChanged);
            DependencyPropertyDescriptor.FromProperty(FrameworkElement.HeightProperty, type).AddValueChanged(this, OnWidthHeightChanged);
            this._flowContentInheritedPropertiesDictionary = new Dictionary<DependencyProperty, DependencyProperty>();
            FillFlowContentInheritedProperties();
        }
        #endregion constructors
        #region static constructor
        static ReportTemplate()
        {
            // Defaults to NaN by NaN, meaning no page size; UpdateFlowContentPageSize then leaves
            // FlowContentPageSize empty.
            PageSizeProperty = DependencyProperty.Register(
                nameof(PageSize),
                typeof(Size),
                typeof(ReportTemplate),
                new UIPropertyMetadata(
                    new Size(Double.NaN, Double.NaN),
                    OnPageSizeChanged));
            FlowContentProperty = DependencyProperty.Register(
                nameof(FlowContent),
                typeof(FlowDocument),
                typeof(ReportTemplate),
                new UIPropertyMetadata(null));
            PageForegroundProperty = DependencyProperty.Register(
                nameof(PageForeground),
                typeof(UIElement),
                typeof(ReportTemplate),
                new UIPropertyMetadata(null));
            PageBackgroundProperty = DependencyProperty.Register(
                nameof(PageBackground),
                typeof(UIElement),
                typeof(ReportTemplate),
                new UIPropertyMetadata(null));
            // PageIndex and PageNumber update each other through their change callbacks; the loop
            // stops because WPF raises a callback only when the value actually changes.
            PageIndexProperty = DependencyProperty.Register(
                nameof(PageIndex),
                typeof(int),
                typeof(ReportTemplate),
                new UIPropertyMetadata(0, OnPageIndexChanged));
            PageNumberProperty = DependencyProperty.Register(
                nameof(PageNumber),
                typeof(int),
                typeof(ReportTemplate),
                new UIPropertyMetadata(1, OnPageNumberChanged));
            // The validation callback rejects any page count of zero or less.
            PageCountProperty = DependencyProperty.Register(
                nameof(PageCount),
                typeof(int),
                typeof(ReportTemplate),
                new UIPropertyMetadata(1),
                (value) => (int)value > 0);
            // Shares FlowDocument's ColumnWidth property with a default of Double.MaxValue; the
            // value is copied into the flow document through the inherited property map.
            FlowContentColumnWidthProperty = FlowDocument.ColumnWidthProperty.AddOwner(typeof(ReportTemplate), new FrameworkPropertyMetadata(Double.MaxValue));
            ReportProperty = DependencyProperty.Register(
                nameof(Report),
                typeof(Report),
                typeof(ReportTemplate));
            TemplateNameProperty = DependencyProperty.Register(
                nameof(TemplateName),
                typeof(string),
                typeof(ReportTemplate));
            OwnerKeyProperty = DependencyProperty.Register(
                nameof(OwnerKey),
                typeof(string),
                typeof(ReportTemplate));
            ReportGroupProperty = DependencyProperty.Register(
                nameof(ReportGroup),
                typeof(string),
                typeof(ReportTemplate));
            // Margin is coerced against the page size and every margin change recomputes Width and
            // Height from PageSize.
            MarginProperty.OverrideMetadata(typeof(ReportTemplate), new FrameworkPropertyMetadata(OnMarginChanged, CoerseMargin));
            // Read-only for callers outside the class; only the class itself sets it, through the
            // key.
            FlowContentPageSizePropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(FlowContentPageSize),
                typeof(Size),
                typeof(ReportTemplate),
                new UIPropertyMetadata(Size.Empty));
            FlowContentPageSizeProperty = FlowContentPageSizePropertyKey.DependencyProperty;
            IsBusyPropertyKey = DependencyProperty.RegisterReadOnly(
                nameof(IsBusy),
                typeof(bool),
                typeof(ReportTemplate),
                new PropertyMetadata());
            IsBusyProperty = IsBusyPropertyKey.DependencyProperty;
        }
        #endregion static constructor

        #region public properties
        /// <summary>
        /// True while Lock(true) has been called more times than Lock(false).
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            protected internal set { SetValue(IsBusyPropertyKey, value); }
        }

        public Size PageSize
        {
            get { return (Size)GetValue(PageSizeProperty); }
            set { SetValue(PageSizeProperty, value); }
        }

        public FlowDocument FlowContent
        {
            get { return (FlowDocument)GetValue(FlowContentProperty); }
            set { SetValue(FlowContentProperty, value); }
        }

        /// <summary>
        /// Area left for flow text after the page borders and margins, read from the laid-out flow
        /// page view; Size.Empty when PageSize has a NaN side.
        /// </summary>
        public Size FlowContentPageSize
        {
            get { return (Size)GetValue(FlowContentPageSizeProperty); }
            set { SetValue(FlowContentPageSizePropertyKey, value); }
        }

        /// <summary>
        /// Every change to this list rebuilds the page panel through
        /// OnPageBorderItemsCollectionChanged.
        /// </summary>
        public IList<UIElement> PageBorderList
        {
            get { return this._pageBorderList; }
        }

        /// <summary>
        /// Same list as PageBorderList, exposed as a non-generic IList.
        /// </summary>
        public IList PageBorder
        {
            get
            {
                return this._pageBorderList;
            }
        }

        public UIElement PageForeground
        {
            get { return (UIElement)GetValue(PageForegroundProperty); }
            set { SetValue(PageForegroundProperty, value); }
        }

        public UIElement PageBackground
        {
            get { return (UIElement)GetValue(PageBackgroundProperty); }
            set { SetValue(PageBackgroundProperty, value); }
        }

        /// <summary>
        /// Zero-based index of the flow page shown; -1 is used during pagination to unload the
        /// previous page.
        /// </summary>
        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        /// <summary>
        /// One-based page number, always kept equal to PageIndex plus one by the change callbacks.
        /// </summary>
        public int PageNumber
        {
            get { return (int)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        public Report Report
        {
            get { return (Report)GetValue(ReportProperty); }
            set { SetValue(ReportProperty, value); }
        }

        public string OwnerKey
        {
            get { return (string)GetValue(OwnerKeyProperty); }
            set { SetValue(OwnerKeyProperty, value); }
        }

        public string TemplateName
        {
            get { return (string)GetValue(TemplateNameProperty); }
            set { SetValue(TemplateNameProperty, value); }
        }

        public string ReportGroup
        {
            get { return (string)GetValue(ReportGroupProperty); }
            set { SetValue(ReportGroupProperty, value); }
        }

        public double FlowContentColumnWidth
        {
            get { return (double)GetValue(FlowContentColumnWidthProperty); }
            set { SetValue(FlowContentColumnWidthProperty, value); }
        }

        /// <summary>
        /// Maps each property of this control to the FlowDocument property that receives its value
        /// when the document has no local value.
        /// </summary>
        public Dictionary<DependencyProperty, DependencyProperty> FlowContentInheritedPropertiesDictionary { get { return this._flowContentInheritedPropertiesDictionary; } }
        /// <summary>
        /// Keyed by page index; each entry holds the distinct data contexts found on that page when
        /// it was connected.
        /// </summary>
        private Dictionary<int, IList<object>> _pageIndexToDataContexts = new Dictionary<int, IList<object>>();
        public Dictionary<int, IList<object>> PageIndexToDataContexts { get { return this._pageIndexToDataContexts; } }
        #endregion public properties

        #region public methods
        /// <summary>
        /// BaseUri lets relative references in the markup resolve against the template's location.
        /// The stream is disposed once parsing ends.
        /// </summary>
        public static ReportTemplate Load(Uri uri)
        {
            using (var stream = PackStreamHelper.GetWebStream(uri, FileAccess.Read))
            {
                var context = new ParserContext() { BaseUri = uri };
                return ReportTemplate.Load(stream, context);
            }
        }

        /// <summary>
        /// Returns null when the root element of the markup is not a ReportTemplate.
        /// </summary>
        public static ReportTemplate Load(Stream stream, ParserContext context)
        {
            return context == null ?
                XamlReader.Load(stream) as ReportTemplate :
                XamlReader.Load(stream, context) as ReportTemplate;
        }

        /// <summary>
        /// Returns the FlowContent document itself after preparing it for this template, or null
        /// when no content is set.
        /// </summary>
        public FlowDocument CreateFlowDocument()
        {
            var document = this.FlowContent;
            if (document != null)
                this.SetupFlowDocument(document);
            return document;
        }

        /// <summary>
        /// Skips all work during construction and after Dispose, when there is no paginator or
        /// template yet.
        /// </summary>
        public void UpdateFlowContentPageSize()
        {
            if (this._documentPaginator == null || this._documentPaginator.Template == null)
                return;
            var pageSize = PageSize;
            var flowContentPageSize = Size.Empty;
            if (!Double.IsNaN(pageSize.Width) && !Double.IsNaN(pageSize.Height))
            {
                // The control is invalidated and laid out again so that the flow page view's
                // ActualWidth and ActualHeight reflect the current page size, borders and margin.
                this._documentPaginator.Invalidate();
                this._documentPaginator.EnsureTemplateLayout(false, this._documentPaginator.Template);
                flowContentPageSize = new Size(FlowContentPage.ActualWidth, FlowContentPage.ActualHeight);
            }
            FlowContentPageSize = flowContentPageSize;
        }

        public void Dispose()
        {
            // Runs first, while the list of connected report controls is still intact, so each one
            // is notified.
            DisconnectLastPage();//ensure OnPageDisconnected is called even when not done by pagedDocumentViewer

            var type = this.GetType();
            DependencyPropertyDescriptor.FromProperty(FrameworkElement.WidthProperty, type).RemoveValueChanged(this, OnWidthHeightChanged);
            DependencyPropertyDescriptor.FromProperty(FrameworkElement.HeightProperty, type).RemoveValueChanged(this, OnWidthHeightChanged);
            if (this._flowContentPage != null)
            {
                // Detaching the paginator before disposing the page view releases the flow
                // document from it.
                this._flowContentPage.DocumentPaginator = null;
                ((IDisposable)this._flowContentPage).Dispose();
            }
            _backgroundControl.Content = null;
            _foregroundControl.Content = null;
            // Removing the border elements and flow page from the panel leaves them free to be
            // placed in another parent.
            _pagePanel.Children.Clear();
            this._pageBorderList.CollectionChanged -= OnPageBorderItemsCollectionChanged;
            this._flowContentPage = null;
            this._pageBorderList = null;
            this._documentPaginator.Dispose();
            this._documentPaginator = null;
            this._flowContentInheritedPropertiesDictionary.Clear();
            this._flowContentInheritedPropertiesDictionary = null;
            // Bindings are cleared before Report is set to null, so no binding can put a value
            // back afterwards.
            BindingOperations.ClearAllBindings(this);
            Report = null;
            this._pageIndexToDataContexts.Clear();
        }

        /// <summary>
        /// Reads the settings and border list from the Report and from the Report's own template,
        /// which may differ from this instance.
        /// </summary>
        public void UpdateReportSettingsPageSizeWithoutMarginAndBorderSize()
        {
            var reportSettings = this.Report?.ReportSettings;
            var reportTemplate = this.Report?.Template;
            if (reportSettings == null || reportTemplate == null)
                return;

            var pageSize = reportSettings.ActualPageSize;
            var width = pageSize.Width;
            var height = pageSize.Height;
            var margin = reportSettings.PageMargin;
            // Only the heights of border elements are subtracted, because the borders are stacked
            // vertically. For example, an 800 by 1100 page with 40 on every side and borders of 60
            // and 40 gives 800 - 80 = 720 wide and 1100 - 100 - 80 = 920 high.
            for (int i = 0; i < reportTemplate.PageBorderList.Count; i++)
            {
                var fe = reportTemplate.PageBorderList[i] as FrameworkElement;
                if (fe != null)
                    height -= fe.ActualHeight;
            }
            // Both sides are clamped at zero when the margins and borders exceed the page.
            width = Math.Max((width - margin.Left - margin.Right), 0);
            height = Math.Max((height - margin.Bottom - margin.Top), 0);
            reportSettings.ActualPageWithoutMarginAndBorderSize = new PageSize(width, height);
        }

        /// <summary>
        /// Lets code outside the class notify and release the report controls of the current page.
        /// </summary>
        internal void DisconnectLastPage()
        {
            OnPageDisconnected();
        }
        #endregion public methods

        #region internal properties
        public DocumentPaginator DocumentPaginator { get { return this._documentPaginator; } }

        internal DocumentPageView FlowContentPage { get { return this._flowContentPage; } }
        #endregion internal properties

        #region protected properties
        /// <summary>
        /// Hides UserControl.Content from public use, because the control's content comes from its
        /// own XAML.
        /// </summary>
        protected new object Content
        {
            get
            {
                return base.Content;
            }
            set
            {
                base.Content = value;
            }
        }

        /// <summary>
        /// Calls nest: each Lock(true) needs a matching Lock(false) before IsBusy turns false.
        /// </summary>
        protected internal void Lock(bool doLock)
        {
            if (doLock)
                _lockCount++;
            else
                _lockCount--;
            this.IsBusy = (_lockCount > 0);
        }
        #endregion protected properties

        #region protected methods
        /// <summary>
        /// Virtual so that a derived template can change which control properties flow into the
        /// document. Clear runs first because Add throws on a key that is already present.
        /// </summary>
        protected virtual void FillFlowContentInheritedProperties()
        {
            this.FlowContentInheritedPropertiesDictionary.Clear();
            this.FlowContentInheritedPropertiesDictionary.Add(FrameworkElement.LanguageProperty, FrameworkContentElement.LanguageProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(FrameworkElement.FlowDirectionProperty, FlowDocument.FlowDirectionProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.ForegroundProperty, FlowDocument.ForegroundProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.BackgroundProperty, FlowDocument.BackgroundProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(FlowContentColumnWidthProperty, FlowDocument.ColumnWidthProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.FontFamilyProperty, FlowDocument.FontFamilyProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.FontSizeProperty, FlowDocument.FontSizeProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.FontStretchProperty, FlowDocument.FontStretchProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.FontStyleProperty, FlowDocument.FontStyleProperty);
            this.FlowContentInheritedPropertiesDictionary.Add(Control.FontWeightProperty, FlowDocument.FontWeightProperty);
        }

        /// <summary>
        /// NaN page padding is turned into zero so the flow text fills the whole flow page area.
        /// </summary>
        protected virtual void SetupFlowDocument(FlowDocument document)
        {
            var padding = document.PagePadding;
            if (Double.IsNaN(padding.Left)) padding.Left = 0;
            if (Double.IsNaN(padding.Top)) padding.Top = 0;
            if (Double.IsNaN(padding.Right)) padding.Right = 0;
            if (Double.IsNaN(padding.Bottom)) padding.Bottom = 0;
            document.PagePadding = padding;
            // The page view is detached from any earlier paginator before the document is changed.
            this.FlowContentPage.DocumentPaginator = null;
            var report = this.Report;
            // A report culture overrides the document language; SetInheritedProperties then skips
            // Language, because it is now a local value.
            if (report != null && report.ReportSettings != null && report.ReportSettings.ReportCulture != null)
                document.Language = XmlLanguage.GetLanguage(report.ReportSettings.ReportCulture.IetfLanguageTag);
            this.SetInheritedProperties(document);
            this.UpdateBindings(document);
            // Layout runs before the size update so that border heights are current.
            this.UpdateLayout();

            this.UpdateReportSettingsPageSizeWithoutMarginAndBorderSize();

            // The report is notified only after the document has its properties, bindings and
            // layout.
            if (report != null)
                report.OnFlowDocumentReady();

            Flow.RemoveDisabledItems();
        }

        /// <summary>
        /// A value is copied only when the document has no local value. For example, a FontSize set
        /// on the FlowDocument stays, while one left unset takes the template's FontSize.
        /// </summary>
        protected void SetInheritedProperties(FlowDocument document)
        {
            foreach (var item in this.FlowContentInheritedPropertiesDictionary)
            {
                if (document.ReadLocalValue(item.Value) == DependencyProperty.UnsetValue)
                    document.SetValue(item.Value, this.GetValue(item.Key));
            }
        }

        /// <summary>
        /// The data context is assigned under the report culture, so bindings that evaluate at that
        /// moment format with it. This reads Report.ReportSettings without a null check.
        /// </summary>
        protected void UpdateBindings(FlowDocument document)
        {
            if (document.DataContext != this.DataContext)
            {
                using (CultureSelector.Instance.SetTemporaryCulture(this.Report.ReportSettings.ReportCulture))
                {
                    document.DataContext = this.DataContext;
                }
            }
        }
        #endregion protected methods

        #region Paginator

        /// <summary>
        /// Presents the whole template as one DocumentPage per flow page, with the page count taken
        /// from the inner FlowDocument paginator minus any skipped pages.
        /// </summary>
        public class Paginator : DocumentPaginator
        {
            #region construction
            protected internal Paginator(ReportTemplate template)
                : base()
            {
                if (template == null)
                    throw new ArgumentNullException("template");
                this._template = template;
            }
            #endregion construction

            #region overriden members
            public override bool IsPageCountValid
            {
                // With no flow content the count is valid at once and stays at its current value.
                get { return IsFlowPageCountValid || Template.FlowContent == null; }
            }

            public override int PageCount
            {
                get { return this._pageCount; }
            }

            /// <summary>
            /// Setting an equal size is ignored; a new size is stored on the template and marks the
            /// flow page count invalid.
            /// </summary>
            public override Size PageSize
            {
                get { return Template.PageSize; }
                set
                {
                    if (value == Template.PageSize)
                        return;
                    Template.PageSize = value;
                    IsFlowPageCountValid = false;
                }
            }

            public override IDocumentPaginatorSource Source
            {
                get { return Template; }
            }

            /// <summary>
            /// Paginates synchronously and marks the count valid; it does nothing when there is no
            /// flow content.
            /// </summary>
            public override void ComputePageCount()
            {
                if (Template.FlowContent == null)
                    return;
                PaginateFlowContent();
                IsFlowPageCountValid = true;
            }

            /// <summary>
            /// Starts pagination; the count becomes valid only in
            /// OnPaginatorComputePageCountCompleted, which also raises PagesChanged.
            /// </summary>
            public override void ComputePageCountAsync()
            {
                if (Template.FlowContent == null)
                    return;
                PaginateFlowContentAsync();
            }

            public override DocumentPage GetPage(int pageIndex)
            {
                var template = Template;
                // An invalid count starts background pagination. Until that finishes, the template
                // is not switched to the requested page.
                if (!IsPageCountValid)
                    ComputePageCountAsync();
                if (IsPageCountValid)
                {
                    template.OnPageDisconnected();//ensure OnPageDisconnected is called even when not done by pagedDocumentViewer
                    // The requested index is mapped through the skipped page numbers before it is
                    // used to select the flow page.
                    pageIndex = ReportSettingsData.GetPageIndex(pageIndex, this._skippedPageNumbers);
                    // Setting PageNumber also sets PageIndex through the callback, and the page
                    // view's binding then shows that flow page.
                    template.PageNumber = (pageIndex + 1);
                    // A full UpdateLayout is needed so that the new flow page's visuals exist
                    // before OnPageConnected walks them.
                    EnsureTemplateLayout(true, template);
                    template.OnPageConnected();
                }
                // One DocumentPage wrapping the template is built once and returned for every
                // index; only the template's contents change between calls.
                if (this._page == null)
                {
                    var bounds = new Rect(template.DesiredSize);
                    this._page = new DocumentPage(template, template.DesiredSize, bounds, bounds);
                }
                return this._page;
            }
            #endregion overriden members

            #region public members
            public ReportTemplate Template { get { return this._template; } }

            /// <summary>
            /// Forces a fresh measure and arrange, and requires pagination again before GetPage
            /// switches pages.
            /// </summary>
            public void Invalidate()
            {
                Template.InvalidateMeasure();
                Template.InvalidateArrange();
                IsFlowPageCountValid = false;
            }

            /// <summary>
            /// prepares to leave the template
            /// avoid references
            /// </summary>
            public void Dispose()
            {
                this._template = null;
                if (this._page != null)
                {
                    this._page.Dispose();
                    this._page = null;
                }
            }

            /// <summary>
            /// Stores the list as given; when the count is already valid it is recomputed at once,
            /// so later removals from the list are reflected.
            /// </summary>
            public void SetSkippedPageNumbers(List<int> skippedPageNumbers)
            {
                this._skippedPageNumbers = skippedPageNumbers;
                //Update count in case skipped pages removed after count generation
                if (IsPageCountValid)
                {
                    UpdatePageCount();
                }
            }

            /// <summary>
            /// For example, 10 flow pages with 2 skipped page numbers give a count of 8.
            /// </summary>
            private void UpdatePageCount()
            {
                if (this._skippedPageNumbers != null)
                    this._pageCount = (Template.PageCount - this._skippedPageNumbers.Count);
                else
                    this._pageCount = Template.PageCount;
            }
            #endregion public members

            #region protected members
            /// <summary>
            /// A NaN side becomes Double.MaxValue, so that side is measured without a limit.
            /// </summary>
            protected Size PageSizeForMeasure
            {
                get
                {
                    var pageSize = PageSize;
                    if (Double.IsNaN(pageSize.Width)) pageSize.Width = Double.MaxValue;
                    if (Double.IsNaN(pageSize.Height)) pageSize.Height = Double.MaxValue;
                    return pageSize;
                }
            }

            protected internal bool IsFlowPageCountValid
            {
                get { return this._isFlowPageCountValid; }
                set { this._isFlowPageCountValid = value; }
            }

            /// <summary>
            /// Setting PageIndex to -1 unloads the displayed page before the new paginator is
            /// attached. The template is then laid out so the flow area's actual size can serve as
            /// the flow page size.
            /// </summary>
            protected virtual void PaginateFlowContent()
            {
                var template = Template;
                template.FlowContentPage.DocumentPaginator = null;
                template.PageIndex = -1;//force unloading previous page
                var paginator = ((IDocumentPaginatorSource)template.CreateFlowDocument()).DocumentPaginator;
                template.FlowContentPage.DocumentPaginator = paginator;
                EnsureTemplateLayout(false, template);
                // The flow paginator's page size is the space left for flow text, not the full
                // page size.
                paginator.PageSize = new Size(template.FlowContentPage.ActualWidth, template.FlowContentPage.ActualHeight);
                paginator.ComputePageCount();
                template.PageCount = paginator.PageCount;
                UpdatePageCount();
            }

            /// <summary>
            /// Same steps as PaginateFlowContent, but the count is taken later from the completion
            /// handler.
            /// </summary>
            protected virtual void PaginateFlowContentAsync()
            {
                var template = Template;
                template.FlowContentPage.DocumentPaginator = null;
                template.PageIndex = -1;//force unloading previous page
                var paginator = ((IDocumentPaginatorSource)template.CreateFlowDocument()).DocumentPaginator;
                template.FlowContentPage.DocumentPaginator = paginator;
                EnsureTemplateLayout(false, template);
                paginator.PageSize = new Size(template.FlowContentPage.ActualWidth, template.FlowContentPage.ActualHeight);
                paginator.ComputePageCountCompleted += OnPaginatorComputePageCountCompleted;
                paginator.ComputePageCountAsync();
            }

            /// <summary>
            /// With updateLayout true a full layout pass runs. Otherwise measure and arrange run
            /// only when invalid, with measure using PageSizeForMeasure and arrange using the
            /// template's desired size.
            /// </summary>
            protected internal void EnsureTemplateLayout(bool updateLayout, ReportTemplate template)
            {
                if (updateLayout)
                    template.UpdateLayout();
                else
                {
                    if (!template.IsMeasureValid)
                        template.Measure(PageSizeForMeasure);
                    if (!template.IsArrangeValid)
                        template.Arrange(new Rect(Template.DesiredSize));
                }
            }
            #endregion protected members

            #region private methods
            /// <summary>
            /// Unsubscribes first, so a paginator reused for another run does not report to this
            /// handler twice.
            /// </summary>
            private void OnPaginatorComputePageCountCompleted(object sender, AsyncCompletedEventArgs e)
            {
                var paginator = sender as DocumentPaginator;
                paginator.ComputePageCountCompleted -= OnPaginatorComputePageCountCompleted;
                IsFlowPageCountValid = true;
                Template.PageCount = paginator.PageCount;
                UpdatePageCount();
                // Tells viewers that every page from index 0 may have changed now that the count
                // is known.
                OnPagesChanged(new PagesChangedEventArgs(0, paginator.PageCount));
            }
            #endregion private methods

            #region fields
            private ReportTemplate _template;
            private bool _isFlowPageCountValid = false;
            private List<int> _skippedPageNumbers;
            private int _pageCount = 0;

            private DocumentPage _page;
            #endregion fields
        }
        #endregion Paginator

        #region private methods
        /// <summary>
        /// Each control on the page being left is told it is disconnected, and the list is then
        /// emptied so the controls are not held.
        /// </summary>
        private void OnPageDisconnected()
        {
            for (int i = 0; i < this._reportControls.Count; i++)
            {
                this._reportControls[i].OnPageDisconnected();
            }
            this._reportControls.Clear();
        }

        /// <summary>
        /// Gathers report controls and data contexts from the visual tree of the flow page shown
        /// and from every border element and its children.
        /// </summary>
        private void OnPageConnected()
        {
            int pageIndex = this.PageIndex;
            List<object> dataContexts = new List<object>();
            // A new list is stored only when this page index has no entry yet.
            if (!this._pageIndexToDataContexts.ContainsKey(pageIndex))
                this._pageIndexToDataContexts[pageIndex] = dataContexts;
            this._reportControls.Clear();
            // Requires a connected flow page; GetPage calls this only after the layout pass.
            foreach (var item in this._flowContentPage.DocumentPage.Visual.ThisAndAllChildren(false))
            {
                AddDataContextAndReportControl(dataContexts, this._reportControls, item);
            }
            for (int i = 0; i < this.PageBorderList.Count; i++)
            {
                var item = this.PageBorderList[i];
                AddDataContextAndReportControl(dataContexts, this._reportControls, item);
                foreach (var subitem in item.AllChildren(false))
                {
                    AddDataContextAndReportControl(dataContexts, this._reportControls, subitem);
                }
            }
            // Border sizes may have changed with the new page's content, so the size without
            // margin and borders is recomputed before the controls are notified.
            UpdateReportSettingsPageSizeWithoutMarginAndBorderSize();
            for (int i = 0; i < this._reportControls.Count; i++)
            {
                this._reportControls[i].OnPageConnected();
            }
        }

        /// <summary>
        /// A data context is added only when it is not null and not already in the list; an element
        /// can both supply a context and be a report control.
        /// </summary>
        private static void AddDataContextAndReportControl(List<object> dataContexts, IList<IReportControl> reportControls, DependencyObject item)
        {
            object dataContext = null;
            if (item is FrameworkContentElement)
                dataContext = (item as FrameworkContentElement).DataContext;
            else if (item is FrameworkElement)
                dataContext = (item as FrameworkElement).DataContext;
            if (dataContext != null)
                dataContexts.AddNotContained(dataContext);
            if (item is IReportControl)
                reportControls.Add(item as IReportControl);
        }

        /// <summary>
        /// Walks the tree depth first and yields each disabled item without descending into it, so
        /// only the top disabled node of a branch is returned.
        /// </summary>
        private static IEnumerable<DependencyObject> ChildrenToRemove(DependencyObject parent, bool? logicalTree = null)
        {
            foreach (var item in parent.Children(true, logicalTree))
            {
                if (!Flow.IsEnabled(item))
                    yield return item;
                else
                {
                    foreach (var subitem in ChildrenToRemove(item, logicalTree))
                        yield return subitem;
                }
            }
        }
        #endregion private methods

        #region event handlers

        /// <summary>
        /// The margin is coerced first because it depends on the page size. For example, a page of
        /// 800 by 1000 with 50 on every side gives a Width of 700 and a Height of 900.
        /// </summary>
        private static void OnPageSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var template = d as ReportTemplate;
            try
            {
                template.CoerceValue(MarginProperty);
                // The flag stops OnWidthHeightChanged from turning these Width and Height writes
                // back into a new PageSize; finally clears it even on failure.
                template._skipWidthHeightChanged = true;
                template.Width = template.PageSize.Width - (template.Margin.Left + template.Margin.Right);
                template.Height = template.PageSize.Height - (template.Margin.Top + template.Margin.Bottom);
                template.UpdateFlowContentPageSize();
            }
            finally
            {
                template._skipWidthHeightChanged = false;
            }
        }

        /// <summary>
        /// The margin is passed to PageSizeWithName.EnsureMargin together with the current page
        /// size, and the Thickness is rebuilt from the result.
        /// </summary>
        private static object CoerseMargin(DependencyObject d, object baseValue)
        {
            var template = d as ReportTemplate;
            var margin = (Thickness)baseValue;
            var fixedMargin = PageSizeWithName.EnsureMargin(new Margin(margin.Left, margin.Top, margin.Right, margin.Bottom), new PageSize(template.PageSize.Width, template.PageSize.Height));
            return new Thickness(fixedMargin.Left, fixedMargin.Top, fixedMargin.Right, fixedMargin.Bottom);
        }

        /// <summary>
        /// Uses the same Width and Height formula and guard flag as OnPageSizeChanged.
        /// </summary>
        private static void OnMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var template = d as ReportTemplate;
            try
            {
                template._skipWidthHeightChanged = true;
                var pageSize = template.PageSize;
                var margin = template.Margin;
                template.Width = pageSize.Width - (margin.Left + margin.Right);
                template.Height = pageSize.Height - (margin.Top + margin.Bottom);
                template.UpdateFlowContentPageSize();
            }
            finally
            {
                template._skipWidthHeightChanged = false;
            }
        }

        private static void OnPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ReportTemplate).PageNumber = (d as ReportTemplate).PageIndex + 1;
        }

        private static void OnPageNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ReportTemplate).PageIndex = (d as ReportTemplate).PageNumber - 1;
        }

        /// <summary>
        /// Turns a direct resize back into a page size. For example, a Width of 700 with side
        /// margins of 50 gives a page width of 800.
        /// </summary>
        private void OnWidthHeightChanged(object sender, EventArgs e)
        {
            if (this._skipWidthHeightChanged)
                return;
            this.UpdateFlowContentPageSize();
            this.PageSize = new Size(this.Width + this.Margin.Left + this.Margin.Right,
                                     this.Height + this.Margin.Top + this.Margin.Bottom);
        }

        /// <summary>
        /// Any change to the border list, including a reorder, rebuilds the whole panel.
        /// </summary>
        private void OnPageBorderItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FillPagePanel();
        }

        /// <summary>
        /// Removing the handler before adding it keeps one subscription per element when the panel
        /// is rebuilt.
        /// </summary>
        private void RegisterPageBorderElementChange(FrameworkElement element, bool register)
        {
            if (element == null)
                return;
            element.SizeChanged -= OnPageBorderElementSizeChanged;
            if (register)
                element.SizeChanged += OnPageBorderElementSizeChanged;
        }

        /// <summary>
        /// A border that changes size changes the space left for flow text.
        /// </summary>
        private void OnPageBorderElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateFlowContentPageSize();
        }

        /// <summary>
        /// With several borders the last one docks at the bottom and the others at the top, unless
        /// a dock is set locally; a single border docks at the top. The flow page view is added
        /// after the borders.
        /// </summary>
        private void FillPagePanel()
        {
            this._pagePanel.Children.Clear();
            var count = PageBorderList.Count;
            if (count > 0)
            {
                if (count > 1)
                {
                    var lastBorder = PageBorderList[count - 1];
                    if (lastBorder.ReadLocalValue(DockPanel.DockProperty) == DependencyProperty.UnsetValue)
                        DockPanel.SetDock(lastBorder, Dock.Bottom);
                }
                foreach (var element in PageBorderList)
                {
                    if (element.ReadLocalValue(DockPanel.DockProperty) == DependencyProperty.UnsetValue)
                        DockPanel.SetDock(element, Dock.Top);
                    this._pagePanel.Children.Add(element);
                    RegisterPageBorderElementChange(element as FrameworkElement, true);
                }
            }
            this._pagePanel.Children.Add(this._flowContentPage);
            this.UpdateFlowContentPageSize();
        }
        #endregion event handlers

        #region fields
        /// <summary>
        /// Created in the constructor and set to null by Dispose; UpdateFlowContentPageSize checks
        /// it for null.
        /// </summary>
        private Paginator _documentPaginator;
        /// <summary>
        /// Report controls of the currently connected page, kept until OnPageDisconnected notifies
        /// and clears them.
        /// </summary>
        private List<IReportControl> _reportControls;
        private NotifyChangeList<UIElement> _pageBorderList;
        private DocumentPageView _flowContentPage;
        /// <summary>
        /// True only while a page size or margin handler writes Width and Height.
        /// </summary>
        private bool _skipWidthHeightChanged = false;
        private Dictionary<DependencyProperty, DependencyProperty> _flowContentInheritedPropertiesDictionary;
        /// <summary>
        /// Nesting depth of Lock calls; IsBusy mirrors whether it is above zero.
        /// </summary>
        private int _lockCount;
        #endregion fields

        #region dependensy properties
        public static readonly DependencyProperty PageSizeProperty;
        public static readonly DependencyProperty FlowContentProperty;
        public static readonly DependencyProperty PageForegroundProperty;
        public static readonly DependencyProperty PageBackgroundProperty;
        public static readonly DependencyProperty PageIndexProperty;
        public static readonly DependencyProperty PageNumberProperty;
        public static readonly DependencyProperty PageCountProperty;
        public static readonly DependencyProperty FlowContentColumnWidthProperty;
        public static readonly DependencyProperty FlowContentPageSizeProperty;
        private static readonly DependencyPropertyKey FlowContentPageSizePropertyKey;
        public static readonly DependencyProperty ReportProperty;
        public static readonly DependencyProperty TemplateNameProperty;
        public static readonly DependencyProperty OwnerKeyProperty;
        public static readonly DependencyProperty ReportGroupProperty;
        public static readonly DependencyProperty IsBusyProperty;
        /// <summary>
        /// Internal so other code in the assembly can set IsBusy through the key.
        /// </summary>
        internal static readonly DependencyPropertyKey IsBusyPropertyKey;
        #endregion dependensy properties
    }
}
