/*
 * Hosts Direct3D 9 rendering inside a WPF ContentControl by drawing into an offscreen texture and
 * showing it through a D3DImage. On each WPF composition frame, OnRendering lazily creates the
 * Direct3D object, the device and the render targets, resets the device when a size or DPI change
 * has been flagged, and, when NeedsRedraw is set, clears the targets and raises the render events.
 * Scene viewers attached through AddSceneViewer receive the device lifecycle events and the
 * per-frame render events, and get this control as their host. A SharpDXException during a frame
 * leads to a full reinitialization of Direct3D and the device. Snapshot methods draw the displayed
 * image into a bitmap and convert it to several pixel formats and palettes.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Viewers;
using LorsaRa.Modelling.Sharpdx.Scene;
using LorsaRa.Modelling.WPF.Properties;
using LorsaRa.UI.WPF;
using SharpDX;
using SharpDX.Direct3D9;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PropertyChangedEventArgs = LorsaRa.Common.Events.PropertyChangedEventArgs;
using Size2 = LorsaRa.Math.LinearAlgebra.Size2;

namespace LorsaRa.Modelling.Sharpdx
{
    public partial class SharpDXControl : ContentControl, LorsaRa.Modelling.Scene.ISceneViewerHost, INotifyPropertyChanged, IDisposable
    {
        #region Constants
        /// <summary>
        /// GetSystemMetrics index that returns nonzero when the process runs in a remote desktop
        /// session; InitializeDirect3D refuses to use Direct3D in that case.
        /// </summary>
        private const int SM_REMOTESESSION = 0x1000;
        #endregion

        #region Events
        public event EventHandler Rendering;
        public event EventHandler RenderingDone;
        public event EventHandler BeforeRendering;
        public event EventHandler DeviceCreated;
        public event EventHandler DeviceDestroyed;
        /// <summary>
        /// Lost and reset handlers are kept in a SubscribersTable instead of a plain delegate
        /// field; OnDeviceLost and OnDeviceReset call them by iterating its Handlers.
        /// </summary>
        public event EventHandler DeviceLost
        {
            add
            {
                _deviceLostSubscribers.Add(value);
            }
            remove
            {
                _deviceLostSubscribers.Remove(value);
            }
        }

        public event EventHandler DeviceReset
        {
            add
            {
                _deviceResetSubscribers.Add(value);
            }
            remove
            {
                _deviceResetSubscribers.Remove(value);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Members
        /// <summary>
        /// Viewers currently attached through AddSceneViewer; the list is used to ignore duplicate
        /// adds and to detach every viewer in Dispose.
        /// </summary>
        private List<ISceneViewer> _sceneViewers;

        private ColorSRGB _backgroundColor;
        /// <summary>
        /// Cached copy of the background color, with full alpha, in the form Device.Clear takes; it
        /// is rebuilt only in the BackgroundColor setter.
        /// </summary>
        private ColorBGRA _sharpDXBackgroundColor;
        private double _dpi;

        private bool _isReady;
        /// <summary>
        /// Set whenever a new frame must be drawn, for example after device creation, a resize or a
        /// device reset; OnRendering clears it before drawing so a request made during drawing
        /// schedules another frame.
        /// </summary>
        private bool _needRedraw;
        /// <summary>
        /// Set by resize and DPI changes and consumed by the next OnRendering, which resets the
        /// device to the new pixel size and recreates the render targets.
        /// </summary>
        private bool _sizeChanged;

        /// <summary>
        /// True only when the device reports more than one simultaneous render target; it decides
        /// whether a second R32F target is created and cleared.
        /// </summary>
        private bool _useMultipleRenderTargets;
        private Texture _renderTexture;
        private Surface _renderSurface;
        private Texture _depthTexture;
        private Surface _depthSurface;
        private PresentParameters _presentParameters;

        private DirectXStatus _status;
        private Direct3D _direct3D;
        private Device _device;
        private FontProvider _fontProvider;
        /// <summary>
        /// These flags are only ever ORed; InitializeDirect3D adds either hardware or software
        /// vertex processing depending on the adapter caps.
        /// </summary>
        private CreateFlags _createFlags = CreateFlags.FpuPreserve | CreateFlags.Multithreaded;

        /// <summary>
        /// Created on the first frame with the current DPI and assigned as the source of the
        /// displayed image; it is set back to null when DPI changes so the next frame builds a new
        /// one.
        /// </summary>
        private D3DImage _d3dimage;

        /// <summary>
        /// The formats are static and shared by every control; they are checked against adapter 0
        /// in InitializeDirect3D and used for the back buffer, the render texture and the depth
        /// buffer.
        /// </summary>
        private static Format _adapterFormat = Format.X8R8G8B8;
        private static Format _backbufferFormat = Format.A8R8G8B8;
        private static Format _depthStencilFormat = Format.D24S8;
        /// <summary>
        /// Null until the first InitializeDirect3D call decides between Direct3DEx and Direct3D;
        /// being static, that decision is reused for every later control in the process.
        /// </summary>
        private static bool? _useDeviceEx;
        private static Pool _pool = Pool.Managed;

        private SubscribersTable<EventHandler> _deviceResetSubscribers = new SubscribersTable<EventHandler>();
        private SubscribersTable<EventHandler> _deviceLostSubscribers = new SubscribersTable<EventHandler>();
        #endregion

        #region compilation constructors
        /// <summary>
        /// Lets SharpDX release COM objects from their finalizers when they are not disposed
        /// explicitly.
        /// </summary>
        static SharpDXControl()
        {
            SharpDX.Configuration.EnableReleaseOnFinalizer = true;
        }

        /// <summary>
        /// No Direct3D work happens here; the constructor only subscribes to
        /// CompositionTarget.Rendering, and the first frame callback creates everything else.
        /// </summary>
        public SharpDXControl()
        {
            IsTabStop = false;
            InitializeComponent();
            _sceneViewers = new List<ISceneViewer>();

            // Register dpi scaling.
            if (AppInitialization.Instance != null)
            {
                // The application-wide DPI is used when an initialization object exists, otherwise
                // 96, which is 100% scaling.
                _dpi = AppInitialization.Instance.Dpi;
            }
            else
            {
                // 100% dpi is 96
                _dpi = 96;
            }

            _useMultipleRenderTargets = false;

            // Register render event
            CompositionTarget.Rendering += OnRendering;
        }
        #endregion

        #region Properties
        public bool UseMultipleRenderTargets
        {
            get { return _useMultipleRenderTargets; }
        }

        public Texture RenderTexture
        {
            get { return _renderTexture; }
        }

        public Surface RenderSurface
        {
            get { return _renderSurface; }
        }

        public Texture DepthTexture
        {
            get { return _depthTexture; }
        }

        public Surface DepthSurface
        {
            get { return _depthSurface; }
        }

        public Image Image
        {
            get { return _image; }
        }

        public PresentParameters PresentParameters
        {
            get { return _presentParameters; }
        }

        public Direct3D Direct3D
        {
            get { return _direct3D; }
        }

        public Device Device
        {
            get { return _device; }
        }

        public DirectXStatus DirectXStatus
        {
            get { return _status; }
            private set
            {
                _status = value;
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only on a real change, passing the new value and its
        /// negation as the old one; OnDeviceCreated sets it to true and OnDeviceDestroyed sets it
        /// to false.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            private set
            {
                if (value == _isReady)
                {
                    return;
                }

                _isReady = value;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsReady", value, !value));
                }
            }
        }

        public bool NeedsRedraw
        {
            get { return _needRedraw; }
            set { _needRedraw = value; }
        }

        /// <summary>
        /// False while layout has not yet given the control a width and height.
        /// </summary>
        public bool HasSize
        {
            get { return ActualWidth != 0 && ActualHeight != 0; }
        }

        public Size2 Size
        {
            get { return new Size2(ActualWidth, ActualHeight); }
        }
        /// <summary>
        /// Width over height in device-independent units, e.g. 800 by 600 gives 1.333; 1 is
        /// returned when either side is zero so callers never divide by zero.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                double w = ActualWidth;
                double h = ActualHeight;
                if (w == 0 || h == 0)
                {
                    return 1;
                }
                return w / h;
            }
        }

        public ColorSRGB BackgroundColor
        {
            get { return _backgroundColor; }
            // Equal colors are ignored so no PropertyChanged is raised; otherwise the cached clear
            // color is rebuilt before listeners are told, and the change shows on the next redraw.
            set
            {
                if (value.Equals(_backgroundColor))
                {
                    return;
                }
                var temp = _backgroundColor;
                _backgroundColor = value;
                _sharpDXBackgroundColor = new ColorBGRA(_backgroundColor.R, _backgroundColor.G, _backgroundColor.B, 255);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("BackgroundColor", value, temp));
                }
            }
        }

        public double DPI
        {
            get { return _dpi; }
            // A DPI change invalidates the pixel size, so the render targets are released and
            // detached from the D3DImage, the D3DImage is dropped and a resize is flagged; the
            // next frame creates a new D3DImage with the new DPI and resets the device.
            set
            {
                if (value == _dpi)
                {
                    return;
                }

                double temp = _dpi;
                _dpi = value;

                ReleaseRenderTargets(true);
                _d3dimage = null;
                _sizeChanged = true;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DPI", value, temp));
                }
            }
        }

        public Pool Pool
        {
            get { return _pool; }
        }

        public FontProvider FontProvider
        {
            get { return _fontProvider; }
        }

        public bool UseDeviceEx
        {
            get { return _useDeviceEx.HasValue && _useDeviceEx.Value; }
            // Direct3D9Ex devices do not support the managed pool, so the Ex path switches the
            // shared static pool to Default; the non-Ex path uses Managed.
            private set
            {
                _useDeviceEx = value;

                if (value)
                {
                    _pool = Pool.Default;
                }
                else
                {
                    _pool = Pool.Managed;
                }
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Adding a viewer that is already attached does nothing; otherwise its handlers are wired
        /// to the six lifecycle and render events and it is given this control as its host, so it
        /// receives DeviceCreated the next time a device is made.
        /// </summary>
        public void AddSceneViewer(ISceneViewer sceneViewer)
        {
            ValidationHelper.ValidateNonNullArgument(sceneViewer, "renderEngine");

            if (_sceneViewers.Contains(sceneViewer))
            {
                return;
            }

            // Register render events
            DeviceCreated += sceneViewer.OnDeviceCreated;
            DeviceDestroyed += sceneViewer.OnDeviceDestroyed;
            DeviceLost += sceneViewer.OnDeviceLost;
            DeviceReset += sceneViewer.OnDeviceReset;
            Rendering += sceneViewer.OnRendering;
            BeforeRendering += sceneViewer.OnBeforeRendering;
            sceneViewer.SceneViewerHost = this;

            _sceneViewers.Add(sceneViewer);
        }

        /// <summary>
        /// Mirrors AddSceneViewer: unknown viewers are ignored, and an attached one is unwired from
        /// all six events and loses its host reference before leaving the list.
        /// </summary>
        public void RemoveSceneViewer(ISceneViewer sceneViewer)
        {
            ValidationHelper.ValidateNonNullArgument(sceneViewer, "renderEngine");

            if (!_sceneViewers.Contains(sceneViewer))
            {
                return;
            }

            // Unregister render events
            DeviceCreated -= sceneViewer.OnDeviceCreated;
            DeviceDestroyed -= sceneViewer.OnDeviceDestroyed;
            DeviceLost -= sceneViewer.OnDeviceLost;
            DeviceReset -= sceneViewer.OnDeviceReset;
            Rendering -= sceneViewer.OnRendering;
            BeforeRendering -= sceneViewer.OnBeforeRendering;
            sceneViewer.SceneViewerHost = null;

            _sceneViewers.Remove(sceneViewer);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Converts the SharpDX control's renderings into a bitmap image.</summary>
        /// <returns>The SharpDX control's image</returns>
        public ImageSource GetImageSource()
        {
            // Every snapshot variant captures the current image with CreateImageSource and then
            // converts it with ConvertImageSource at the control's DPI.
            return ConvertImageSource(CreateImageSource(), PixelFormats.Rgb24, BitmapPalettes.WebPalette, _dpi);
        }

        /// <summary>Converts the SharpDX control's renderings into a black and white bitmap image.</summary>
        /// <returns>The SharpDX control's black and white image</returns>
        public ImageSource GetImageSourceBlackAndWhite()
        {
            return ConvertImageSource(CreateImageSource(), PixelFormats.Indexed1, BitmapPalettes.BlackAndWhite, _dpi);
        }

        /// <summary>Converts the SharpDX control's renderings into a 256 gray image.</summary>
        /// <returns>The SharpDX control's 256 gray image</returns>
        public ImageSource GetImageSource256Gray()
        {
            return ConvertImageSource(CreateImageSource(), PixelFormats.Indexed8, BitmapPalettes.Gray256, _dpi);
        }
        /// <summary>Converts the SharpDX control's renderings into a regular 16 color image.</summary>
        /// <returns>The SharpDX control's 16 color image</returns>
        public ImageSource GetImageSource16Colors()
        {
            return ConvertImageSource(CreateImageSource(), PixelFormats.Indexed4, BitmapPalettes.Halftone8, _dpi);
        }

        /// <summary>Converts the SharpDX control's renderings into a regular 256 color image.</summary>
        /// <returns>The SharpDX control's 256 color image</returns>
        public ImageSource GetImageSource256Colors()
        {
            return ConvertImageSource(CreateImageSource(), PixelFormats.Indexed8, BitmapPalettes.Halftone256, _dpi);
        }
        #endregion

        #region Private Functions
        /// <summary>Converts the SharpDX control's renderings into a bitmap image represented.</summary>
        /// <returns>The SharpDX control's image</returns>
        private RenderTargetBitmap CreateImageSource()
        {
            // The control's size in device-independent units, rounded to whole numbers, is the
            // size at which the image is drawn into the visual.
            int surfaceWidth = Convert.ToInt32(ActualWidth);
            int surfaceHeight = Convert.ToInt32(ActualHeight);

            DrawingVisual dv = new DrawingVisual();
            // Ratio of the current DPI to 96, e.g. 144 dpi gives 1.5, so a 400 by 300 control
            // becomes a 600 by 450 pixel bitmap tagged with 144 dpi.
            double scale = _dpi / 96.0;
            using (DrawingContext context = dv.RenderOpen())
            {
                context.DrawImage(Image.Source, new Rect(0, 0, surfaceWidth, surfaceHeight));
            }

            // Render using the scene's DPI times the scaling factor for the DPI so that the resulting bitmap matches the on-screen size
            RenderTargetBitmap bitmap = new RenderTargetBitmap(Convert.ToInt32(surfaceWidth * scale), Convert.ToInt32(surfaceHeight * scale), _dpi, _dpi, PixelFormats.Pbgra32);
            bitmap.Render(dv);
            bitmap.Freeze();

            return bitmap;
        }


        protected void OnRendering(EventArgs e)
        {
            if (Rendering != null)
            {
                Rendering(this, e);
            }
        }

        protected void OnRenderingDone(EventArgs e)
        {
            if (RenderingDone != null)
            {
                RenderingDone(this, e);
            }
        }

        protected void OnBeforeRendering(EventArgs e)
        {
            if (BeforeRendering != null)
            {
                BeforeRendering(this, e);
            }
        }
        /// <summary>
        /// Subscribers run before the flags change, so when IsReady becomes true the viewers have
        /// already seen the new device, and NeedsRedraw makes the next frame draw.
        /// </summary>
        protected void OnDeviceCreated(EventArgs e)
        {
            if (DeviceCreated != null)
            {
                DeviceCreated(this, e);
            }

            NeedsRedraw = true;
            IsReady = true;
        }

        protected void OnDeviceDestroyed(EventArgs e)
        {
            if (DeviceDestroyed != null)
            {
                DeviceDestroyed(this, e);
            }

            IsReady = false;
        }

        /// <summary>
        /// Lost and reset handlers are called one by one from their subscriber tables; OnRendering
        /// raises lost just before Device.Reset and reset right after it.
        /// </summary>
        protected void OnDeviceLost(EventArgs e)
        {
            foreach (EventHandler subscriber in _deviceLostSubscribers.Handlers)
            {
                subscriber(this, e);
            }
        }

        protected void OnDeviceReset(EventArgs e)
        {
            foreach (EventHandler subscriber in _deviceResetSubscribers.Handlers)
            {
                subscriber(this, e);
            }
        }

        /// <summary>
        /// Teardown order matters: viewers are detached first, then the render targets are released
        /// before the device that owns them, and the device before the Direct3D object that created
        /// it.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Remove scene viewers.
            for (int i = _sceneViewers.Count - 1; i >= 0; --i)
            {
                RemoveSceneViewer(_sceneViewers[i]);
            }

            ReleaseRenderTargets(disposing);

            ReleaseDevice();

            ReleaseDirect3D();

            // Remove and destroy the anything having to do with the scene's rendering.
            if (_d3dimage != null)
            {
                _d3dimage.IsFrontBufferAvailableChanged -= OnIsFrontBufferAvailableChanged;
            }

            // Stops the per-frame callback so no more frames try to use the released device.
            CompositionTarget.Rendering -= OnRendering;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Only a real width or height change flags a resize; the device reset itself happens
            // on the next frame in OnRendering.
            if (sizeInfo.HeightChanged || sizeInfo.WidthChanged)
            {
                _sizeChanged = true;
                NeedsRedraw = true;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Size", new Size(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height), new Size(sizeInfo.PreviousSize.Width, sizeInfo.PreviousSize.Height)));
                }
            }
        }

        /// <summary>
        /// Status starts as Unavailable_Unknown, so every early return leaves DirectX unavailable;
        /// only a run that passes every check ends with Available.
        /// </summary>
        private void InitializeDirect3D()
        {
            DirectXStatus = DirectXStatus.Unavailable_Unknown;

            // Any previous device and Direct3D object are released first, so a reinitialization
            // after a device loss starts from nothing.
            ReleaseDevice();
            ReleaseDirect3D();

            if (GetSystemMetrics(SM_REMOTESESSION) != 0)
            {
                DirectXStatus = DirectXStatus.Unavailable_RemoteSession;
                return;
            }

            // If DirectXEx hasn't been determined, determine it
            if (!_useDeviceEx.HasValue)
            {
                try
                {
                    _direct3D = new Direct3DEx();
                    UseDeviceEx = true;
                }
                catch
                {
                    try
                    {
                        _direct3D = new Direct3D();
                        UseDeviceEx = false;
                    }
                    catch (SharpDX.SharpDXException)
                    {
                        DirectXStatus = DirectXStatus.Unavailable_MissingDirectX;
                        return;
                    }
                    catch
                    {
                        DirectXStatus = DirectXStatus.Unavailable_Unknown;
                        return;
                    }
                }
            }
            else
            {
                // Later calls reuse the stored choice; a failure here is reported as unknown
                // without trying the other kind.
                try
                {
                    if (_useDeviceEx.Value)
                    {
                        _direct3D = new Direct3DEx();
                    }
                    else
                    {
                        _direct3D = new Direct3D();
                    }
                }
                catch
                {
                    DirectXStatus = DirectXStatus.Unavailable_Unknown;
                    return;
                }
            }

            // Check device
            bool result;
            Result dxResult;
            // Adapter 0 must support a hardware device with the fixed adapter and back buffer
            // formats in windowed mode, and the depth-stencil format must match them; otherwise
            // the Direct3D object is released and the status stays unknown.
            result = _direct3D.CheckDeviceType(0, DeviceType.Hardware, _adapterFormat, _backbufferFormat, true, out dxResult);
            if (!result)
            {
                ReleaseDirect3D();
                return;
            }

            result = _direct3D.CheckDepthStencilMatch(0, DeviceType.Hardware, _adapterFormat, _backbufferFormat, _depthStencilFormat, out dxResult);
            if (!result)
            {
                ReleaseDirect3D();
                return;
            }

            // Check hardware transform and lighting support
            if ((_direct3D.GetDeviceCaps(0, DeviceType.Hardware).DeviceCaps & DeviceCaps.HWTransformAndLight) != 0)
            {
                _createFlags |= CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                _createFlags |= CreateFlags.SoftwareVertexProcessing;
            }

            DirectXStatus = DirectXStatus.Available;
        }

        /// <summary>
        /// Requires Available status and an existing D3DImage, which OnRendering creates before
        /// calling here; on success the device, render targets, font provider and D3DImage back
        /// buffer are all set up for the current size.
        /// </summary>
        private void InitializeDevice()
        {
            if (DirectXStatus != DirectXStatus.Available)
            {
                return;
            }

            ReleaseDevice();

            int surfaceWidth = GetSurfaceWidth();
            int surfaceHeight = GetSurfaceHeight();

            // A window with no style, sized to the surface, gives the device the window handle it
            // needs; drawing still goes to the offscreen render texture shown through the
            // D3DImage.
            var hwndSource = new HwndSource(0, 0,
                                            0, 0,
                                            0,
                                            surfaceWidth, surfaceHeight,
                                            "SharpDXControl",
                                            IntPtr.Zero);

            // Windowed discard swap chain with the surface's pixel size and an automatic
            // depth-stencil buffer; OnRendering later updates only the width and height before
            // resetting.
            _presentParameters = new PresentParameters();
            _presentParameters.SwapEffect = SwapEffect.Discard;
            _presentParameters.DeviceWindowHandle = hwndSource.Handle;
            _presentParameters.Windowed = true;
            _presentParameters.BackBufferWidth = surfaceWidth;
            _presentParameters.BackBufferHeight = surfaceHeight;
            _presentParameters.BackBufferFormat = _backbufferFormat;
            _presentParameters.AutoDepthStencilFormat = _depthStencilFormat;
            _presentParameters.EnableAutoDepthStencil = true;
            try
            {
                if (UseDeviceEx)
                {
                    _device = new DeviceEx((Direct3DEx)Direct3D, 0,
                                            DeviceType.Hardware,
                                            hwndSource.Handle,
                                            _createFlags,
                                            _presentParameters);
                }
                else
                {
                    _device = new Device(Direct3D, 0,
                                            DeviceType.Hardware,
                                            hwndSource.Handle,
                                            _createFlags,
                                            _presentParameters);
                }

                // Enable z-buffering:
                Device.SetRenderState(RenderState.ZEnable, 1);
                // The capability is read from the new device, so the choice of a second render
                // target can differ after each device creation.
                _useMultipleRenderTargets = Device.Capabilities.SimultaneousRTCount > 1;

                // Any targets from an earlier device are released before new ones are made on this
                // device and bound as render target 0.
                ReleaseRenderTargets(true);
                CreateSurfaces(GetSurfaceWidth(), GetSurfaceHeight());
                Device.SetRenderTarget(0, _renderSurface);
            }
            catch (SharpDXException)
            {
                // On a SharpDX failure the control's content is replaced by a gray centered
                // message and the status is set so later frames stop at the first check in
                // OnRendering.
                Content = new TextBlock() { Text = LorsaRa.Modelling.WPF.Properties.Resources.SceneViewerHostInitializationFailed, Foreground = Brushes.Gray, FontSize = 16, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                DirectXStatus = DirectXStatus.Unavailable_Unknown;
                return;
            }

            // Created is raised before reset, so viewers see the new device first and then the
            // reset that follows every creation.
            OnDeviceCreated(EventArgs.Empty);
            OnDeviceReset(EventArgs.Empty);

            // Manage composition event.
            CompositionTarget.Rendering -= OnRendering;
            _d3dimage.IsFrontBufferAvailableChanged -= OnIsFrontBufferAvailableChanged;
            CompositionTarget.Rendering += OnRendering;
            _d3dimage.IsFrontBufferAvailableChanged += OnIsFrontBufferAvailableChanged;

            // The D3DImage must be locked while its back buffer is changed; it now points at the
            // native render surface.
            _d3dimage.Lock();
            _d3dimage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, _renderSurface.NativePointer);
            _d3dimage.Unlock();

            // Create font provider.
            _fontProvider = new FontProvider(this);

            // The device was just built at the current size, so a pending resize would only repeat
            // that work.
            _sizeChanged = false;
        }

        /// <summary>
        /// DeviceDestroyed is raised only when a live device is actually disposed; the font
        /// provider is released alongside because it belongs to that device.
        /// </summary>
        private void ReleaseDevice()
        {
            if (_device != null)
            {
                if (!_device.IsDisposed)
                {
                    _device.Dispose();
                    _device = null;
                    OnDeviceDestroyed(EventArgs.Empty);
                }

                if (_fontProvider != null)
                {
                    _fontProvider.Dispose();
                    _fontProvider = null;
                }
            }
        }

        private void ReleaseDirect3D()
        {
            if (_direct3D != null && !_direct3D.IsDisposed)
            {
                _direct3D.Dispose();
                _direct3D = null;
            }
        }

        /// <summary>
        /// Render targets must live in the Default pool; level 0 of each single-level texture is
        /// the surface drawn into. When multiple targets are available, a second R32F texture of
        /// the same size is created as well.
        /// </summary>
        private void CreateSurfaces(int width, int height)
        {
            _renderTexture = new Texture(Device, width, height, 1,
                                         Usage.RenderTarget, _backbufferFormat, Pool.Default);
            _renderSurface = _renderTexture.GetSurfaceLevel(0);

            if (UseMultipleRenderTargets)
            {
                _depthTexture = new Texture(Device, width, height, 1,
                             Usage.RenderTarget, Format.R32F, Pool.Default);
                _depthSurface = _depthTexture.GetSurfaceLevel(0);
            }
        }

        /// <summary>
        /// Runs on every WPF composition frame and does nothing unless DirectX is Available;
        /// creation steps are lazy, so the first frames also create the D3DImage, Direct3D and the
        /// device.
        /// </summary>
        private void OnRendering(object sender, EventArgs e)
        {
            if (DirectXStatus != DirectXStatus.Available)
            {
                return;
            }

            bool deviceLostOrDisposed = false;
            try
            {
                // Initialize
                if (_d3dimage == null)
                {
                    _d3dimage = new D3DImage(DPI);
                    _image.Source = _d3dimage;
                }

                if (Direct3D == null)
                {
                    InitializeDirect3D();
                }

                if (Device == null)
                {
                    // Initialize device
                    InitializeDevice();
                }

                // The device can still be missing after InitializeDevice, e.g. when Direct3D
                // checks failed, and then the frame is skipped.
                if (Device == null)
                {
                    return;
                }

                // Default-pool targets must be released before Device.Reset, and lost/reset events
                // bracket the reset so viewers can drop and rebuild their own device resources;
                // the targets are then recreated at the new size and bound again.
                if (_sizeChanged)
                {
                    // Resize device
                    int surfaceWidth = GetSurfaceWidth();
                    int surfaceHeight = GetSurfaceHeight();

                    _presentParameters.BackBufferWidth = surfaceWidth;
                    _presentParameters.BackBufferHeight = surfaceHeight;

                    // Release render targets
                    ReleaseRenderTargets(true);

                    // Reset device
                    OnDeviceLost(EventArgs.Empty);
                    Device.Reset(_presentParameters);
                    OnDeviceReset(EventArgs.Empty);

                    // Recreate render targets
                    CreateSurfaces(surfaceWidth, surfaceHeight);

                    Device.SetRenderTarget(0, _renderSurface);

                    _sizeChanged = false;
                    NeedsRedraw = true;
                }

                bool needsRedraw = NeedsRedraw;
                if (needsRedraw)
                {
                    // The flag is cleared before drawing so a request made by a viewer during this
                    // frame schedules the next one.
                    NeedsRedraw = false;
                    _d3dimage.Lock();
                    try
                    {
                        // While the front buffer is unavailable nothing is drawn, but the back
                        // buffer and dirty rectangle are still set.
                        if (_d3dimage.IsFrontBufferAvailable)
                        {
                            // Render
                            Result result = Device.TestCooperativeLevel();
                            // A failed cooperative level check is turned into a SharpDXException
                            // so the outer handler marks the device as lost and reinitializes it.
                            if (result.Failure)
                            {
                                DirectXStatus = DirectXStatus.Unavailable_Unknown;
                                throw new SharpDXException("Device.TestCooperativeLevel() failed");
                            }

                            // Run the before-rendering pass.
                            Device.BeginScene();
                            OnBeforeRendering(EventArgs.Empty);
                            Device.EndScene();
                            Device.Present();

                            // Clear the render targets.
                            if (UseMultipleRenderTargets)
                            {
                                // The second target is cleared to white, which puts 1.0 in every
                                // channel of the R32F surface.
                                Device.SetRenderTarget(0, _depthSurface);
                                Device.Clear(ClearFlags.Target, new ColorBGRA(255, 255, 255, 255), 1.0f, 0);
                            }

                            Device.SetRenderTarget(0, _renderSurface);
                            // The main target is cleared to the background color with depth 1.0
                            // and stencil 0, then stays bound for the Rendering handlers.
                            Device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, _sharpDXBackgroundColor, 1.0f, 0);

                            // Render the render events.
                            Device.BeginScene();
                            try
                            {
                                OnRendering(EventArgs.Empty);
                            }
                            catch (SharpDXException)
                            {
                                deviceLostOrDisposed = true;
                                throw;
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            Device.EndScene();
                            Device.Present();
                        }

                        // The whole image is marked dirty so WPF recomposites the full frame from
                        // the render surface.
                        _d3dimage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, _renderSurface.NativePointer);
                        _d3dimage.AddDirtyRect(new Int32Rect(0, 0, _d3dimage.PixelWidth, _d3dimage.PixelHeight));
                    }
                    finally
                    {
                        // Unlock runs even when rendering throws, so the D3DImage never stays
                        // locked.
                        _d3dimage.Unlock();
                    }
                }
            }
            catch (SharpDXException)
            {
                deviceLostOrDisposed = true;
            }
            catch (Exception)
            {
                throw;
            }

            // After a loss, Direct3D and the device are rebuilt at once; if that fails, everything
            // is released and the status is set to Available so the next frame starts again from
            // InitializeDirect3D.
            if (deviceLostOrDisposed)
            {
                try
                {
                    // Reinitialize Direct3D and the device after a loss.
                    InitializeDirect3D();
                    InitializeDevice();

                    if (DirectXStatus != Sharpdx.DirectXStatus.Available)
                    {
                        // Release the device.
                        ReleaseDevice();
                        ReleaseDirect3D();
                        DirectXStatus = DirectXStatus.Available;
                    }
                    else
                    {
                        // Send an update to the viewport
                        NeedsRedraw = true;
                    }
                }
                catch (SharpDXException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Raised for each frame that gets past the early returns and does not end in a
            // rethrown exception, whether or not anything was drawn.
            OnRenderingDone(EventArgs.Empty);
        }

        /// <summary>
        /// Pixel width is the layout width scaled by DPI over 96 and rounded, e.g. 300.4 at 120 dpi
        /// gives 375.5, which rounds to 376; a zero-size control still gets 1 pixel so the device
        /// and textures can be created.
        /// </summary>
        private int GetSurfaceWidth()
        {
            return System.Math.Max(Convert.ToInt32(ActualWidth * DPI / 96.0), 1);
        }

        private int GetSurfaceHeight()
        {
            return System.Math.Max((Convert.ToInt32(ActualHeight * DPI / 96.0)), 1);
        }

        /// <summary>
        /// A null source gives null; otherwise the bitmap is converted to the requested format and
        /// palette, its pixels are copied out and a new frozen bitmap is built with the given DPI
        /// on both axes.
        /// </summary>
        private static ImageSource ConvertImageSource(BitmapSource imageSource, PixelFormat pixelFormat, BitmapPalette palette, double imageSourceDpi)
        {
            if (imageSource == null)
            {
                return null;
            }

            FormatConvertedBitmap imageSourceConverted = new FormatConvertedBitmap(imageSource, pixelFormat, palette, 0);

            // Final stride = (((w * bits_per_pixel) + 7) / 8)
            int finalStride = (imageSource.PixelWidth * imageSourceConverted.Format.BitsPerPixel + 7) / 8;
            byte[] finalArray = new byte[imageSourceConverted.PixelHeight * finalStride];
            imageSourceConverted.CopyPixels(finalArray, finalStride, 0);

            // Be sure that the final image has the correct DPI
            var ret = BitmapSource.Create(imageSource.PixelWidth, imageSource.PixelHeight, imageSourceDpi, imageSourceDpi, pixelFormat, palette, finalArray, finalStride);

            if (ret.CanFreeze)
            {
                ret.Freeze();
            }

            return ret;
        }

        /// <summary>
        /// Surfaces are released before the textures they come from; with disposing set, the
        /// D3DImage back buffer is also detached so it no longer refers to a released surface.
        /// </summary>
        private void ReleaseRenderTargets(bool disposing)
        {
            if (_renderSurface != null)
            {
                _renderSurface.Dispose();
                _renderSurface = null;
            }

            if (_depthSurface != null)
            {
                _depthSurface.Dispose();
                _depthSurface = null;
            }

            if (_renderTexture != null)
            {
                _renderTexture.Dispose();
                _renderTexture = null;
            }

            if (_depthTexture != null)
            {
                _depthTexture.Dispose();
                _depthTexture = null;
            }

            if (disposing)
            {
                if (_d3dimage != null)
                {
                    _d3dimage.Lock();
                    _d3dimage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                    _d3dimage.Unlock();
                }
            }
        }

        /// <summary>
        /// When the front buffer returns the device is rebuilt, which also subscribes the frame
        /// callback again; when it goes away the frame callback is removed so no frames run
        /// meanwhile.
        /// </summary>
        void OnIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (_d3dimage.IsFrontBufferAvailable)
                {
                    InitializeDevice();
                }
                else
                {
                    CompositionTarget.Rendering -= OnRendering;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Win32 system metrics query used with SM_REMOTESESSION to detect a remote session.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetSystemMetrics")]
        static extern int GetSystemMetrics(int smIndex);

        /// <summary>
        /// Within this class the name D3DImage resolves to this subclass, which passes the single
        /// DPI value for both the horizontal and vertical resolution.
        /// </summary>
        class D3DImage : System.Windows.Interop.D3DImage
        {
            public D3DImage(double dpi) : base(dpi, dpi)
            {
            }
        }
        #endregion
    }
}
