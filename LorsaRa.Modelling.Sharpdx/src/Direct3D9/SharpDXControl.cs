/*
 * Renders a Direct3D 9 scene into an offscreen render target and shows it in WPF through a
 * D3DImage assigned to the base class's Image. OnRendering drives the whole cycle. It lazily
 * creates the image, Direct3D and the device, and rebuilds surfaces after a size, DPI or device
 * change. It then clears, lets subscribers draw between BeginScene and EndScene, presents, and
 * hands the render surface to the image as its back buffer. The Direct3D and device containers are
 * reference counted: Ref in the constructor, Deref on dispose. A SharpDX or COM error during a
 * frame releases the device, Direct3D and surfaces so later frames can build them again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Modelling.Scene.Viewers;

using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;

using D3DFormat = SharpDX.Direct3D9.Format;
using D3DMultiSampleType = SharpDX.Direct3D9.MultisampleType;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9
{
    public class SharpDXControl : SharpDXControlBase
    {
        /// <summary>
        /// Clear colour for the render target, kept in BGRA byte order; starts as opaque white and
        /// is replaced by OnBackgroundColorChanged.
        /// </summary>
        private RawColorBGRA _sharpDXBackgroundColor;
        /// <summary>
        /// Set by OnRenderSizeChanged and consumed by the next OnRendering, which recreates the
        /// surfaces at the new size and then clears the flag.
        /// </summary>
        private bool _sizeChanged;
        /// <summary>
        /// Set only in AfterDeviceInitialized, when the depth buffer is on; it gates both creation
        /// and binding of the depth surface.
        /// </summary>
        private bool _useMultipleRenderTargets;

        /// <summary>
        /// Optional R32F render target bound to slot 1 during a frame; null unless multiple render
        /// targets and both depth flags are on.
        /// </summary>
        private Surface _depthSurface;

        //Output
        private Surface _renderSurface;

        /// <summary>
        /// Each container is Ref'd in the constructor and Deref'd once on dispose, after which its
        /// field is null.
        /// </summary>
        private Direct3DContainer _direct3DContainer;

        private DeviceContainer _deviceContainer;
        private FontProvider _fontProvider;

        /// <summary>
        /// Created on the first frame with the current DPI, and dropped after a DPI change or a
        /// rendering error so a later frame builds a fresh one.
        /// </summary>
        private D3DImage _d3dimage;

        public SharpDXControl()
            : this(new Direct3DContainer(true), new DeviceContainer(true, true))
        {
        }

        public SharpDXControl(Direct3DContainer direct3DContainer)
            : this(direct3DContainer, new DeviceContainer(true, true))
        {
        }

        /// <summary>
        /// Both containers must be non-null; subscribing to DeviceDestroyed lets the control
        /// release its surfaces whenever the device is destroyed.
        /// </summary>
        public SharpDXControl(Direct3DContainer direct3DContainer, DeviceContainer deviceContainer)
        {
            ValidationHelper.ValidateNonNullArgument(direct3DContainer, nameof(direct3DContainer));
            ValidationHelper.ValidateNonNullArgument(deviceContainer, nameof(deviceContainer));

            _direct3DContainer = direct3DContainer;
            _direct3DContainer.Ref();

            _deviceContainer = deviceContainer;
            _deviceContainer.Ref();
            _deviceContainer.DeviceDestroyed += OnDeviceDestroyed;

            _sharpDXBackgroundColor = new RawColorBGRA(255, 255, 255, 255);
        }

        #region Public properties

        public bool UseMultipleRenderTargets
        {
            get
            {
                return _useMultipleRenderTargets;
            }
        }

        public Surface RenderSurface
        {
            get
            {
                return _renderSurface;
            }
        }

        public Surface DepthSurface
        {
            get
            {
                return _depthSurface;
            }
        }

        public PresentParameters PresentParameters
        {
            get
            {
                return _deviceContainer.PresentParameters;
            }
        }

        public Direct3D Direct3D
        {
            get
            {
                return _direct3DContainer.Direct3D;
            }
        }

        public Direct3DContainer Direct3DContainer
        {
            get
            {
                return _direct3DContainer;
            }
        }

        public Device Device
        {
            get
            {
                return _deviceContainer.Device;
            }
        }

        public DeviceContainer DeviceContainer
        {
            get
            {
                return _deviceContainer;
            }
        }

        public Pool Pool
        {
            get
            {
                return _direct3DContainer.Pool;
            }
        }

        public FontProvider FontProvider
        {
            get
            {
                return _fontProvider;
            }
        }

        public bool UseDeviceEx
        {
            get
            {
                return _direct3DContainer.UseDeviceEx;
            }
        }

        public bool InitializeDepthBuffer
        {
            get
            {
                // Taken from the device container's present parameters, so it tells whether the
                // device was set up with an automatic depth-stencil buffer.
                return (bool)_deviceContainer.PresentParameters.EnableAutoDepthStencil;
            }
        }

        #endregion Public properties

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first. Render targets are then released with disposing true,
            // which also detaches the back buffer from the image, before the device and Direct3D
            // references are given back in that order.
            base.Dispose(disposing);

            ReleaseRenderTargets(disposing);

            ReleaseDevice();
            ReleaseDirect3D();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Renders at once rather than waiting for the next CompositionTarget.Rendering tick;
            // the flag makes that pass recreate surfaces at the new size.
            if (sizeInfo.HeightChanged || sizeInfo.WidthChanged)
            {
                _sizeChanged = true;
                OnRendering(this, EventArgs.Empty);
            }
        }

        protected override void OnRendering(object sender, EventArgs e)
        {
            if (!RenderingEnabled)
            {
                return;
            }

            //prevent Rendering to happen if we haven't attached yet
            if (_direct3DContainer == null || _direct3DContainer.DirectXStatus != DirectXStatus.Available)
            {
                return;
            }

            // Set by the catch blocks; when true after the try, the block below tears down the
            // device, Direct3D, surfaces and image.
            var renderedWithError = false;
            try
            {
                // The image must exist before AfterDeviceInitialized runs, because that method
                // locks it and sets its back buffer.
                if (_d3dimage == null)
                {
                    // Image from which complete dx9 surface is accessible in WPF world
                    _d3dimage = new D3DImage(DPI);
                    Image.Source = _d3dimage;
                }

                var device = Device;

                if (Direct3D == null)
                {
                    //Control was attached to Visual Tree, but we don't have graphic context.
                    _direct3DContainer.Initialize();
                }

                if (device == null)
                {
                    // First frame, or first after recovery: InitializeDevice creates the device
                    // and surfaces, or leaves the device null if Direct3D is unavailable or
                    // creation fails.
                    InitializeDevice();
                    device = Device; //set the new device
                }
                else if (_renderSurface == null)
                {
                    // The device survives but its surfaces were released by OnDeviceDestroyed or
                    // OnDPIChanged, so surfaces, back buffer and font provider are rebuilt.
                    AfterDeviceInitialized(GetSurfaceWidth(), GetSurfaceHeight());
                }

                if (device == null)
                {
                    //Can't initialize the device. Most propably it is on other thred.
                    //Invalidation will be invoked on corresponding
                    return;
                }

                if (_sizeChanged)
                {
                    // The old surfaces are released without detaching them from the image; the
                    // redraw forced below hands the image the new surface at the end of this same
                    // pass.
                    ReleaseRenderTargets(false);

                    var w = GetSurfaceWidth();
                    var h = GetSurfaceHeight();
                    _deviceContainer.RequestBackBufferSize(w, h);
                    CreateSurfaces(w, h);
                    _sizeChanged = false;
                    NeedsRedraw = true;
                }

                if (NeedsRedraw)
                {
                    // Cleared before drawing, so a redraw requested by a handler during this frame
                    // survives to the next one.
                    NeedsRedraw = false;

                    // A failed cooperative level, such as a lost device, becomes a
                    // SharpDXException so the outer handler logs it and runs recovery.
                    var level = device.TestCooperativeLevel();
                    if (level.Failure)
                    {
                        throw new SharpDXException("Device.TestCooperativeLevel() failed");
                    }

                    // The image stays locked from here until the Unlock below while the surface is
                    // drawn and handed over; if an exception interrupts this span, recovery
                    // discards the image.
                    _d3dimage.Lock();

                    OnBeforeRendering(EventArgs.Empty);

                    // The viewport matches the image's pixel size, which follows the back buffer
                    // set on it, with the full 0 to 1 depth range.
                    device.Viewport = new RawViewport
                    {
                        Width = _d3dimage.PixelWidth,
                        Height = _d3dimage.PixelHeight,
                        MinDepth = 0f,
                        MaxDepth = 1f
                    };

                    //Setting needed render surfaces
                    if (UseMultipleRenderTargets && _depthSurface != null)
                    {
                        // Slot 1 is unbound first so the depth surface is not bound to two slots
                        // while it is cleared through slot 0; clearing with white writes 1.0 into
                        // each R32F texel.
                        device.SetRenderTarget(1, null);
                        device.SetRenderTarget(0, _depthSurface);
                        device.Clear(ClearFlags.Target, new RawColorBGRA(255, 255, 255, 255), 1f, 0);
                    }

                    device.SetRenderTarget(0, _renderSurface);

                    // The Z and stencil flags are only valid when the device has a depth-stencil
                    // buffer, so they are cleared only then.
                    if ((bool)PresentParameters.EnableAutoDepthStencil)
                    {
                        device.Clear(ClearFlags.Target | ClearFlags.ZBuffer | ClearFlags.Stencil, _sharpDXBackgroundColor, 1.0f, 0);
                    }
                    else
                    {
                        device.Clear(ClearFlags.Target, _sharpDXBackgroundColor, 1.0f, 0);
                    }

                    if (UseMultipleRenderTargets && _depthSurface != null)
                    {
                        // Bound after the clears so the scene writes colour to slot 0 and depth
                        // values to slot 1 in one pass.
                        device.SetRenderTarget(1, _depthSurface);
                    }

                    device.BeginScene();

                    try
                    {
                        // Subscribers draw here, inside BeginScene and EndScene.
                        OnRendering(EventArgs.Empty);
                    }
                    catch (SharpDXException exception)
                    {
                        ApplicationLog.Instance.AddException(exception);
                        renderedWithError = true;
                        // Rethrown so the outer handler logs it a second time and runs recovery;
                        // exceptions other than COM errors reach the caller without recovery.
                        throw;
                    }
                    catch (System.Runtime.InteropServices.COMException exception)
                    {
                        ApplicationLog.Instance.AddException(exception);
                        renderedWithError = true;
                        throw;
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                    // After-rendering handlers still run inside the scene, before EndScene.
                    OnAfterRendering(EventArgs.Empty);
                    device.EndScene();

                    device.Present();

                    //According to https://msdn.microsoft.com/en-us/library/ms748299(v=vs.110).aspx
                    SetBackBuffer();

                    _d3dimage.Unlock();
                }
            }
            catch (Exception exception) when (exception is SharpDXException || exception is System.Runtime.InteropServices.COMException)
            {
                // Only SharpDX and COM failures lead to recovery; other exception types propagate
                // and skip OnRenderingDone and the cache reset below.
                ApplicationLog.Instance.AddException(exception);
                renderedWithError = true;
            }
            catch (Exception)
            {
                throw;
            }

            if (renderedWithError)
            {
                // Forces a full redraw once later frames have rebuilt the device, Direct3D,
                // surfaces and image through the initialization branches above.
                NeedsRedraw = true;

                //Invalidate resources that were affected by exception
                _deviceContainer.ReleaseDevice();
                _direct3DContainer.ReleaseDirect3D();
                // Passing true also detaches the old surface from the image before the image
                // itself is dropped.
                ReleaseRenderTargets(true);
                _d3dimage = null;
            }
            OnRenderingDone(EventArgs.Empty);
            // Resets the bindings VerticesStorage remembers between draws, so the next frame sets
            // the vertex declaration and index buffer on the device again instead of relying on
            // state from a released or replaced device.
            VerticesStorage.ClearStaticCache();
        }

        protected override void OnBackgroundColorChanged(IColor newValue, IColor oldValue)
        {
            double alpha;
            ColorSRGB colorsrgb;
            // ToASRGB splits the colour into sRGB channels and an alpha from 0 to 1; alpha 1.0
            // becomes byte 255, and 0.5 becomes 127 because the cast truncates 127.5.
            ColorHelper.ToASRGB(newValue, out alpha, out colorsrgb);

            //WPF stores images in BGR(A) rather than RGB(A)
            _sharpDXBackgroundColor = new RawColorBGRA(colorsrgb.B, colorsrgb.G, colorsrgb.R, (byte)(alpha * 255d));
            base.OnBackgroundColorChanged(newValue, oldValue);
        }

        protected override void OnDPIChanged(double newValue, double oldValue)
        {
            //This will also clear depending resources 
            ReleaseRenderTargets(false);
            // A D3DImage takes its DPI only in its constructor, so it is dropped here. The next
            // frame creates one with the new DPI, finds the device but no render surface, and
            // rebuilds the surfaces and font provider.
            _d3dimage = null;
            base.OnDPIChanged(newValue, oldValue);

            // The font provider is built with the DPI, so it is disposed here and recreated in
            // AfterDeviceInitialized.
            if (_fontProvider != null)
            {
                _fontProvider.Dispose();
                _fontProvider = null;
            }
        }
        #endregion Protected methods

        #region Private methods
        /// <summary>
        /// Gives back this control's reference once; the null check makes further calls do nothing.
        /// </summary>
        private void ReleaseDirect3D()
        {
            if (_direct3DContainer != null)
            {
                _direct3DContainer.Deref();
                _direct3DContainer = null;
            }
        }

        private void ReleaseDevice()
        {
            // The font provider is created from the device container, so it is disposed before
            // that container is given back.
            if (_fontProvider != null)
            {
                _fontProvider.Dispose();
                _fontProvider = null;
            }

            if (_deviceContainer != null)
            {
                _deviceContainer.Deref();
                _deviceContainer.DeviceDestroyed -= OnDeviceDestroyed;
                _deviceContainer = null;
            }
        }

        private void SetBackBuffer()
        {
            // Must run while the image is locked. It enables software fallback when the front
            // buffer is unavailable, then marks the whole image dirty so WPF recomposes it.
            _d3dimage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, _renderSurface.NativePointer, !_d3dimage.IsFrontBufferAvailable);
            _d3dimage.AddDirtyRect(new Int32Rect(0, 0, _d3dimage.PixelWidth, _d3dimage.PixelHeight));
        }

        private void InitializeDevice()
        {
            if (_direct3DContainer == null || _direct3DContainer.DirectXStatus != DirectXStatus.Available)
            {
                return;
            }

            var width = GetSurfaceWidth();
            var height = GetSurfaceHeight();
            _deviceContainer.RequestBackBufferSize(width, height);
            // On failure the status becomes Unavailable_Unknown, so later frames return at the
            // availability check instead of retrying.
            if (_deviceContainer.Initialize(_direct3DContainer))
            {
                AfterDeviceInitialized(width, height);
            }
            else
            {
                _direct3DContainer.DirectXStatus = DirectXStatus.Unavailable_Unknown;
            }
        }

        private void AfterDeviceInitialized(int width, int height)
        {
          // Requests the size again because OnRendering also calls this method directly when only
          // the surfaces are missing.
          DeviceContainer.RequestBackBufferSize(width,height);

            if (InitializeDepthBuffer)
            {
                Device.SetRenderState(RenderState.ZEnable, 1);
                // Multiple render targets are considered only with a depth buffer, and only when
                // the device reports at least two simultaneous targets; otherwise the flag keeps
                // its previous value.
                _useMultipleRenderTargets = Device.Capabilities.SimultaneousRTCount > 1;
            }

            // Surfaces from an earlier device or size are released before new ones are made at the
            // requested size.
            ReleaseRenderTargets(false);
            CreateSurfaces(width, height);

            // Unsubscribing first keeps a single CompositionTarget.Rendering subscription however
            // many times the device is initialized.
            CompositionTarget.Rendering -= OnRendering;
            CompositionTarget.Rendering += OnRendering;

            // Requires _d3dimage to exist; OnRendering creates it before reaching here.
            _d3dimage.Lock();
            SetBackBuffer();
            _d3dimage.Unlock();

            if (_fontProvider == null)
            {
                _fontProvider = new FontProvider(DeviceContainer, DPI);
            }

            // The surfaces already match the current size, so a pending resize is dropped and a
            // full redraw is forced.
            _sizeChanged = false;
            NeedsRedraw = true;
            IsReady = true;
        }

        private void CreateSurfaces(int width, int height)
        {
            var multisampleType = DeviceContainer.PresentParameters.MultiSampleType;
            var multisampleQuality = DeviceContainer.PresentParameters.MultiSampleQuality;

            // The render surface copies the back buffer format and multisampling so it matches the
            // device's presentation settings; it is created non-lockable.
            _renderSurface = Surface.CreateRenderTarget(Device, width, height,
                   DeviceContainer.PresentParameters.BackBufferFormat,
                   multisampleType, multisampleQuality, false);

            // The R32F depth surface holds one float per pixel and shares size and multisampling
            // with the render surface, so both can be bound as simultaneous render targets.
            if (UseMultipleRenderTargets && InitializeDepthBuffer && InitializeDepthSurface)
            {
                _depthSurface = Surface.CreateRenderTarget(Device, width, height, D3DFormat.R32F, multisampleType, multisampleQuality, false);
            }
        }

        private void OnDeviceDestroyed(object sender, EventArgs e)
        {
            // With the surfaces gone, OnRendering sees the null render surface and rebuilds them
            // on the next frame if the device is still present.
            ReleaseRenderTargets(false);
        }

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

            // Only on dispose or recovery is the back buffer detached, so the image does not keep
            // pointing at a released surface; other callers replace the back buffer later instead.
            if (disposing && _d3dimage != null)
            {
                _d3dimage.Lock();
                _d3dimage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                _d3dimage.Unlock();
            }
        }

        #endregion Private methods

        /// <summary>
        /// Exposes CopyBackBuffer from D3DImage.
        /// </summary>
        public class D3DImage : System.Windows.Interop.D3DImage
        {
            /// <summary>
            /// Uses one DPI value for both axes; GetBackBuffer makes the protected CopyBackBuffer
            /// callable from outside.
            /// </summary>
            public D3DImage(double dpi)
                : base(dpi, dpi)
            {
            }

            public System.Windows.Media.Imaging.BitmapSource GetBackBuffer()
            {
                return CopyBackBuffer();
            }
        }
    }
}
