/*
 * HyperlinkEx lets a link navigate only after a left-button release or DoClickEx has armed a
 * one-shot flag. OnRequestNavigate consumes that flag. Outside browser hosting, a "_blank" link is
 * started through Process.Start. Any other absolute URI goes to StartProcess and is marked
 * handled. Launch failures are written to ApplicationLog and shown through NavigationService's
 * error box. HyperlinkPresenter is a templated control that finds a TextBlock in its template and
 * rebuilds one HyperlinkEx inline inside it from Content, Uri, ProcessUri and RunStyle whenever
 * any of them changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Interop;
using System.Diagnostics;

using LorsaRa.Common;
using LorsaRa.Common.WPF;

namespace LorsaRa.UI.WPF {

	public class HyperlinkEx : System.Windows.Documents.Hyperlink
	{
        /// <summary>
        /// One-shot arm flag, set by a left-button release or DoClickEx and cleared in
        /// OnRequestNavigate. A navigation request that arrives unarmed is marked handled and
        /// dropped.
        /// </summary>
        private bool _canNavigate;

        public HyperlinkEx() : base()
        {
            // tab key prohibition
            KeyboardNavigation.SetIsTabStop(this, false);
            // Both constructors subscribe the same handler, so every HyperlinkEx routes
            // RequestNavigate through OnRequestNavigate.
            RequestNavigate += new RequestNavigateEventHandler(OnRequestNavigate);
        }

        public HyperlinkEx(Inline childInline) : base(childInline)
        {
            // tab key prohibition
            KeyboardNavigation.SetIsTabStop(this, false);
            RequestNavigate += new RequestNavigateEventHandler(OnRequestNavigate);
        }

        /// <summary>
        /// Defaults to true, and HyperlinkPresenter copies its own ProcessUri into it. When true, a
        /// site-of-origin URI is turned into a path with PackStreamHelper.GetPath before launching.
        /// </summary>
        public static readonly DependencyProperty ProcessUriProperty =
            DependencyProperty.Register("ProcessUri", typeof(bool), typeof(HyperlinkEx), new PropertyMetadata(true));
        public bool ProcessUri
        {
            get { return (bool)GetValue(ProcessUriProperty); }
            set { SetValue(ProcessUriProperty, value); }
        }

        /// <summary>
        /// Arms the flag before DoClick because DoClick raises RequestNavigate, and an unarmed
        /// request would be swallowed.
        /// </summary>
        public void DoClickEx()
        {
            this._canNavigate = true;
            DoClick();
        }

        protected bool CanNavigate
        {
            get { return _canNavigate; }
            set { _canNavigate = value; }
        }

        /// <summary>
        /// The flag must be set before the base handler raises navigation.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            _canNavigate = true;
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// The null-conditional reads cover an exception thrown before processInfo was assigned.
        /// The message box appears only when the exception has a message. Subclasses can override
        /// this to change error reporting.
        /// </summary>
        protected virtual void ProcessException(Exception e, ProcessStartInfo processInfo)
        {
            ApplicationLog.Instance.AddEntry("ProcessInfo.FileName", processInfo?.FileName);
            ApplicationLog.Instance.AddEntry("ProcessInfo.Verb", processInfo?.Verb);
            ApplicationLog.Instance.AddException(e);
            if (e.Message != null)
            {
                LorsaRa.Common.MVVM.NavigationService.Current?.ShowErrorMessageBox(e.Message);
            }
        }

        protected virtual void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Without a preceding mouse release or DoClickEx, the request is marked handled so
            // neither the shell nor the host acts on it.
            if (!_canNavigate)
            {
                e.Handled = true;
                return;
            }
            // Cleared before launching, so even a launch that throws leaves the link needing a
            // fresh arm for the next request.
            _canNavigate = false;
            Uri uri = NavigateUri;
            String originalUri = uri.OriginalString;
            // The shell branch needs three things: the app is not browser hosted, the original
            // string is non-empty, and the target is "_blank". In that case the link is launched
            // here and never navigated by WPF.
            if (!BrowserInteropHelper.IsBrowserHosted && !String.IsNullOrEmpty(originalUri) && TargetName == "_blank")
            {
                ProcessStartInfo processInfo = null;
                try
                {
                    if (ProcessUri)
                    {
                        if (uri.IsSiteOfOriginUri())
                        {
                            originalUri = PackStreamHelper.GetPath(uri);
                        }
                        processInfo = new ProcessStartInfo(originalUri, null);
                        Process.Start(processInfo);
                    }
                    else
                    {
                        processInfo = new ProcessStartInfo(originalUri);
                        Process.Start(processInfo);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is reported, and the event is still marked handled below, so the
                    // host does not also try the link.
                    ProcessException(ex, processInfo);
                }
                e.Handled = true;
                return;
            }
            // Relative URIs return from StartProcess without launching and stay unhandled, leaving
            // them to the host's navigation.
            StartProcess(uri);
            // Absolute targets were handed to the shell, so the host must not navigate them too.
            if (uri.IsAbsoluteUri)
            {
                e.Handled = true;
            }
        }

        protected void StartProcess(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                return;
            }
            string filePath = string.Empty;
            if (uri.IsFile)
            {
                filePath = uri.LocalPath;
            }
            else
            {
                filePath = uri.OriginalString;
            }
            ProcessStartInfo processInfo = null;
            try
            {
                processInfo = new ProcessStartInfo(filePath);
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                ProcessException(ex, processInfo);
            }
        }
	}

    ///<summary>
    /// Represents Uri implemented with Hyperlink
    ///</summary>
    public class HyperlinkPresenter : Control
    {
        /// <summary>
        /// Given as TargetName to every created hyperlink, which sends its clicks down
        /// HyperlinkEx's shell-launch branch.
        /// </summary>
        const string _blankString = "_blank";

        /// <summary>
        /// All four properties share OnPropertyChanged, so changing any one of them rebuilds the
        /// link.
        /// </summary>
        public static readonly DependencyProperty UriProperty = 
            DependencyProperty.Register("Uri", typeof(Uri), typeof(HyperlinkPresenter), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty ContentProperty = 
            DependencyProperty.Register("Content", typeof(string), typeof(HyperlinkPresenter), new PropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty ProcessUriProperty = 
            DependencyProperty.Register("ProcessUri", typeof(bool), typeof(HyperlinkPresenter), new PropertyMetadata(true, OnPropertyChanged));
        public static readonly DependencyProperty RunStyleProperty = 
            DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(HyperlinkPresenter), new PropertyMetadata(OnPropertyChanged));

		static HyperlinkPresenter()
		{
			//This OverrideMetadata call tells the system that this element wants to provide
			//a style that is different than its base class.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(HyperlinkPresenter), new FrameworkPropertyMetadata(typeof(HyperlinkPresenter)));
		}

        public Uri Uri
        {
            get { return (Uri)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public string Content
        {
            get { return GetValue(ContentProperty) as string; }
            set { SetValue(ContentProperty, value); }
        }

        public bool ProcessUri
        {
            get { return (bool)GetValue(ProcessUriProperty); }
            set { SetValue(ProcessUriProperty, value); }
        }

        public Style RunStyle
        {
            get { return (Style)GetValue(RunStyleProperty); }
            set { SetValue(RunStyleProperty, value); }
        }

        private TextBlock _textBlock;
        /// <summary>
        /// The TextBlock is looked up once the template is applied. Until then CreateContent
        /// returns without doing anything.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _textBlock = Helper.FindChild<TextBlock>(this);

            CreateContent();
        }

        /// <summary>
        /// Override point for supplying a HyperlinkEx subclass. CreateContent sets NavigateUri,
        /// ProcessUri and TargetName afterwards, so any values set here for those are replaced.
        /// </summary>
        protected virtual HyperlinkEx CreateHyperlink(Run run)
        {
            HyperlinkEx hyperlink = new HyperlinkEx(run);

            return hyperlink;
        }

        private void CreateContent()
        {
            if (_textBlock == null)
            {
                return;
            }

            // Cleared before the checks, so an empty Content or a null Uri leaves the block empty
            // instead of keeping a stale link.
            _textBlock.Inlines.Clear();
            if (string.IsNullOrEmpty(Content) || Uri == null)
            {
                return;
            }

            Run run = new Run(Content)
            {
                Style = RunStyle
            };

            var hyperlink = CreateHyperlink(run);

            hyperlink.NavigateUri = Uri;
            hyperlink.ProcessUri = ProcessUri;
            hyperlink.TargetName = _blankString;

            _textBlock.Inlines.Add(hyperlink);
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HyperlinkPresenter presenter = d as HyperlinkPresenter;
            presenter.CreateContent();
        }
    }
}
