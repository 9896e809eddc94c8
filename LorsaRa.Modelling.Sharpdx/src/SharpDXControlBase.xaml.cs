using LorsaRa.Common;
using LorsaRa.Common.Colors;
using LorsaRa.Common.Events;
using Size2 = LorsaRa.Math.LinearAlgebra.Size2;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Viewers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SharpDX;
using SharpDX.Mathematics;
using D3D9 = SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx
{
    /// <summary>
    /// Interaction logic for SharpDXControlBase.xaml
    /// </summary>
    public abstract partial class SharpDXControlBase : ContentControl, IRenderWindowHost, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region Fields

        private List<ISceneViewer> _sceneViewers;
        private IColor _backgroundColor;
        private double _dpi;
        private bool _isReady;
        /// <summary>
        /// This starts true so the first frame draws without waiting for a change.
        /// </summary>
        private bool _needRedraw = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new SharpDXControlBase.
        /// </summary>
        public SharpDXControlBase()
        {
            // Keeps the host out of keyboard tab navigation.
            base.IsTabStop = false;
            InitializeComponent();

            _sceneViewers = new List<ISceneViewer>();

            // Use the application DPI when available
            if (AppInitialization.Instance != null)
            {
                _dpi = AppInitialization.Instance.Dpi;
            }
            else
            {
                // 96 is WPF's base of one device-independent unit per 1/96 inch, so the scale
                // factors below come out as 1.0.
                _dpi = 96.0;
            }

            // CompositionTarget.Rendering is a static event and fires once per WPF frame. The
            // subscription keeps this control reachable until Dispose(bool) removes it.
            CompositionTarget.Rendering += OnRendering;

            _backgroundColor = LorsaRa.Common.Colors.Colors.White;
            RenderingEnabled = true;
            CanBeAsync = true;
            _needRedraw = true;
        }

        #endregion

        #region Properties

        /// <summary>  
        /// Gets the image.  
        /// </summary>  
        public Image Image => _image;

        /// <summary>
        /// Gets whether this control is ready for rendering.
        /// </summary>
        public bool IsReady
        {
            get { return _isReady; }
            protected set
            {
                // Check to see if it's changing
                if (value == _isReady) return;

                // Set the new value
                _isReady = value;

                // Fire the PropertyChanged event if it exists
                if (PropertyChanged != null)
                {
                    // The early return guarantees a change, so the old value is always the
                    // negation of the new one.
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsReady", value, !value));
                }
            }
        }

        /// <summary>
        /// Gets whether rendering is needed.
        /// Setting this to true forces a redraw next time the scene is checked
        /// for dirty elements.
        /// </summary>
        public bool NeedsRedraw
        {
            get { return _needRedraw; }
            set
            {
                if (_needRedraw == value) return;
                _needRedraw = value;
                // Only a false-to-true change invalidates the visual. Clearing the flag triggers
                // no redraw.
                if (value) this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Gets whether size is nonzero in both dimesions.
        /// </summary>
        public bool HasSize
        {
            // A control that is collapsed or not yet laid out reports 0 here.
            get { return (base.ActualWidth != 0 && base.ActualHeight != 0); }
        }

        /// <summary>
        /// Gets the size of this control as a <see cref="Size2"/>.
        /// </summary>
        public Size2 Size
        {
            get { return new Size2(base.ActualWidth, base.ActualHeight); }
        }

        /// <summary>
        /// Gets the width to height ratio of this control. Will return
        /// a value of 1.0 if either width or height is 0.
        /// </summary>
        public double AspectRatio
        {
            get
            {
                double width = base.ActualWidth;
                double height = base.ActualHeight;

                // Guards against division by zero. An 800 by 600 control gives about 1.333.
                if (width == 0 || height == 0)
                    return 1.0;

                return width / height;
            }
        }

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        public IColor BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                // A null value throws here, before value.Equals is called below.
                ValidationHelper.ValidateNonNullArgument(value, "BackgroundColor");

                // Check to see if it's changing
                if (value.Equals(_backgroundColor)) return;
                var oldValue = _backgroundColor;

                // Set the new value
                _backgroundColor = value;

                // Call OnBackgroundColorChanged
                OnBackgroundColorChanged(value, oldValue);
            }
        }

        /// <summary>
        /// Gets or sets the DPI of the viewport image.
        /// </summary>
        public double DPI
        {
            get { return _dpi; }
            set
            {
                // Check to see if it's changing
                if (value == _dpi) return;
                var oldValue = _dpi;

                // Set the new value
                _dpi = value;

                // Call OnDPIChanged
                OnDPIChanged(value, oldValue);
            }
        }

        /// <summary>
        /// Gets or sets whether rendering is enabled.
        /// </summary>
        public bool RenderingEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether this control supports asynchronous operation.
        /// Some cameras and graphics cards may not function correctly when
        /// asynchronous operation is enabled. When this returns false, rendering
        /// commands will always occur.
        /// </summary>
        public bool CanBeAsync { get; set; }

        /// <summary>
        /// Gets or sets whether to initalize the depth surface.
        /// </summary>
        public bool InitializeDepthSurface { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a sceneViewer to this render window.
        /// </summary>
        /// <param name="sceneViewer"></param>
        public void AddSceneViewer(ISceneViewer sceneViewer)
        {
            ValidationHelper.ValidateNonNullArgument(sceneViewer, "renderEngine");

            // Check to see if the rendering engine is already in the collection
            if (_sceneViewers.Contains(sceneViewer))
            {
                // Adding the same viewer twice does nothing, so its handlers are never subscribed
                // twice.
                return;
            }

            // Add the renderEngine to the rendering event
            this.Rendering += new EventHandler(sceneViewer.OnRendering);
            // Only Rendering and BeforeRendering reach viewers. RenderingDone and AfterRendering
            // are not forwarded.
            this.BeforeRendering += new EventHandler(sceneViewer.OnBeforeRendering);

            // Attach a reference of this to the rendering engine
            sceneViewer.RenderWindowHost = this;

            // Store the rendering engine
            _sceneViewers.Add(sceneViewer);
        }

        /// <summary>
        /// Removes a sceneViewer from this render window.
        /// </summary>
        /// <param name="sceneViewer"></param>
        public void RemoveSceneViewer(ISceneViewer sceneViewer)
        {
            ValidationHelper.ValidateNonNullArgument(sceneViewer, "renderEngine");

            // Check to see if the rendering engine is in the collection
            if (!_sceneViewers.Contains(sceneViewer))
            {
                return;
            }

            // Remove the renderEngine from the rendering event
            this.Rendering -= new EventHandler(sceneViewer.OnRendering);
            // A new delegate over the same target and method compares equal, so these lines detach
            // the handlers added in AddSceneViewer.
            this.BeforeRendering -= new EventHandler(sceneViewer.OnBeforeRendering);

            // Erase the reference of this to the rendering engine
            sceneViewer.RenderWindowHost = null;

            // Remove the rendering engine
            _sceneViewers.Remove(sceneViewer);
        }

        /// <summary>
        /// Disposes all resources allocated by this instance.
        /// Note: this does not stop rendering.
        /// </summary>
        public void Dispose()
        {
            // In this class a second call is harmless: the viewer list is already empty, and
            // removing an unsubscribed handler does nothing.
            this.Dispose(true);
        }

        /// <summary>
        /// Gets the current scene image as an ImageSource.
        /// </summary>
        /// <returns></returns>
        public ImageSource GetImageSource()
        {
            // Every snapshot variant goes through CreateImageSource and returns null when the
            // control has zero width or height.
            return ConvertImageSource(this.CreateImageSource(), PixelFormats.Rgb24, BitmapPalettes.WebPalette, _dpi);
        }

        public ImageSource GetImageSourceBlackAndWhite()
        {
            return ConvertImageSource(this.CreateImageSource(), PixelFormats.Indexed1, BitmapPalettes.BlackAndWhite, _dpi);
        }

        public ImageSource GetImageSource256Gray()
        {
            return ConvertImageSource(this.CreateImageSource(), PixelFormats.Indexed8, BitmapPalettes.Gray256, _dpi);
        }

        /// <summary>
        /// Indexed4 holds at most 16 palette entries.
        /// </summary>
        public ImageSource GetImageSource16Colors()
        {
            return ConvertImageSource(this.CreateImageSource(), PixelFormats.Indexed4, BitmapPalettes.Halftone8, _dpi);
        }

        public ImageSource GetImageSource256Colors()
        {
            return ConvertImageSource(this.CreateImageSource(), PixelFormats.Indexed8, BitmapPalettes.Halftone256, _dpi);
        }

        /// <summary>
        /// Gets the current scene image as a RenderTargetBitmap.
        /// </summary>
        /// <returns></returns>
        public RenderTargetBitmap CreateImageSource()
        {
            // We can't save out a zero-sized image
            if (base.ActualWidth == 0 || base.ActualHeight == 0)
                return null;

            // Convert.ToInt32 rounds half to even, so 100.5 gives 100 and 101.5 gives 102.
            int renderWidth = Convert.ToInt32(base.ActualWidth);
            int renderHeight = Convert.ToInt32(base.ActualHeight);

            // Create the drawing to render
            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // The image is drawn at layout size in device-independent units. Pixel scaling
                // comes only from the DPI given to the bitmap below.
                dc.DrawImage(this.Image.Source, new Rect(0, 0, renderWidth, renderHeight));
            }

            // For example, at 144 DPI the scale is 1.5, so a 400 by 300 control gives a 600 by 450
            // pixel bitmap whose logical size stays 400 by 300.
            double imageScale = _dpi / 96.0;

            #region Render the image

            // Render to a bitmap
            var renderBitmap = new RenderTargetBitmap(
                Convert.ToInt32(renderWidth * imageScale),
                Convert.ToInt32(renderHeight * imageScale),
                _dpi, _dpi,
                PixelFormats.Pbgra32);
            renderBitmap.Render(dv);
            // A frozen bitmap is immutable and can be read from threads other than the one that
            // created it.
            renderBitmap.Freeze();

            #endregion

            return renderBitmap;
        }

        public void GetImage(System.IO.Stream stream)
        {
            // We can't save out a zero-sized image
            if (base.ActualWidth == 0 || base.ActualHeight == 0)
                return;

            // A PNG is written only when the source is this D3DImage type; otherwise the stream is
            // left untouched. A zero-sized control also writes nothing.
            if (this.Image.Source is Direct3D9.SharpDXControl.D3DImage image)
            {
                var pngBitmapEncoder = new PngBitmapEncoder();
                pngBitmapEncoder.Frames.Add(BitmapFrame.Create(image.GetBackBuffer()));
                pngBitmapEncoder.Save(stream);
            }
        }

        #region Protected methods

        /// <summary>
        /// This is the handler subscribed to CompositionTarget.Rendering and runs on the UI thread
        /// once per frame.
        /// </summary>
        protected abstract void OnRendering(object sender, EventArgs e);

        /// <summary>
        /// Called when the rendering event has been invoked.
        /// </summary>
        /// <param name="e"></param>
        protected void OnRendering(EventArgs e)
        {
            // The null check covers the case where nothing is subscribed.
            if (this.Rendering != null)
                this.Rendering(this, e);
        }

        /// <summary>
        /// Called when rendering has completed.
        /// </summary>
        /// <param name="e"></param>
        protected void OnRenderingDone(EventArgs e)
        {
            if (this.RenderingDone != null)
                this.RenderingDone(this, e);
        }

        /// <summary>
        /// Called before rendering occurs. If something needs to be set
        /// or cleared before rendering happens, this is where the logic
        /// should go.
        /// </summary>
        /// <param name="e"></param>
        protected void OnBeforeRendering(EventArgs e)
        {
            if (this.BeforeRendering != null)
                this.BeforeRendering(this, e);
        }

        /// <summary>
        /// Called after rendering occurs. If something needs to be set
        /// or cleared after rendering happens, this is where the logic
        /// should go.
        /// </summary>
        /// <param name="e"></param>
        protected void OnAfterRendering(EventArgs e)
        {
            if (this.AfterRendering != null)
                this.AfterRendering(this, e);
        }

        /// <summary>
        /// Called when we need to setup scene render engines after
        /// the D3D device has been created.
        /// </summary>
        /// <param name="e"></param>
        protected void OnDeviceCreated(EventArgs e)
        {

        }

        /// <summary>
        /// Gets the SceneViewers in this viewport.
        /// </summary>
        protected List<ISceneViewer> SceneViewers
        {
            // This is the live list. Changing it directly skips the event wiring and
            // RenderWindowHost assignment done by AddSceneViewer and RemoveSceneViewer.
            get { return _sceneViewers; }
        }

        /// <summary>
        /// Called when this IDisposable instance is being disposed.
        /// If overriding this, make sure to call base when complete.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose of all scene viewers
            for (int i = _sceneViewers.Count - 1; i >= 0; i--)
            {
                // RemoveSceneViewer shrinks the list, so walking from the end keeps the remaining
                // indices valid. A forward loop would skip items.
                this.RemoveSceneViewer(_sceneViewers[i]);
            }

            // Remove all event handlers
            CompositionTarget.Rendering -= OnRendering;
        }

        /// <summary>
        /// Gets the surface width using the current DPI.
        /// </summary>
        /// <returns></returns>
        protected int GetSurfaceWidth()
        {
            // For example, width 100.3 at 120 DPI gives 125.375, which rounds up to 126. A zero
            // width is clamped to 1, so the surface is never zero-sized.
            return (int)System.Math.Max(System.Math.Ceiling(base.ActualWidth * this.DPI / 96.0), 1.0);
        }

        /// <summary>
        /// Gets the surface height using the current DPI.
        /// </summary>
        /// <returns></returns>
        protected int GetSurfaceHeight()
        {
            return (int)System.Math.Max(System.Math.Ceiling(base.ActualHeight * this.DPI / 96.0), 1.0);
        }

        /// <summary>
        /// Called when <see cref="BackgroundColor"/> changes.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        protected virtual void OnBackgroundColorChanged(IColor newValue, IColor oldValue)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("BackgroundColor", newValue, oldValue));
            }
        }

        /// <summary>
        /// Called when <see cref="DPI"/> changes.
        /// </summary>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        protected virtual void OnDPIChanged(double newValue, double oldValue)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("DPI", newValue, oldValue));
            }
        }

        #endregion

        #region Event overrides

        /// <summary>
        /// Raises the <seealso cref="UIElement.RenderSizeChanged"/> event.
        /// </summary>
        /// <param name="sizeInfo"></param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Call the base
            base.OnRenderSizeChanged(sizeInfo);

            // First make sure that something is changing
            if (sizeInfo.HeightChanged ||
                sizeInfo.WidthChanged)
            {
                // Set rendering as dirty
                this.NeedsRedraw = true;

                // The sizes are in device-independent units, with the new size first and the
                // previous size second.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Size", new System.Windows.Size(
                        sizeInfo.NewSize.Width, sizeInfo.NewSize.Height), new System.Windows.Size(
                        sizeInfo.PreviousSize.Width, sizeInfo.PreviousSize.Height)));
                }
            }
        }

        /// <summary>
        /// Gets called when the mouse enters this object.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Call the base first
            base.OnMouseEnter(e);

            // Then fire this event
            RenderWindowMouseEnter?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Converts the specified image source to the given pixel format and palette.
        /// </summary>
        /// <param name="imageSource"></param>
        /// <param name="pixelFormat"></param>
        /// <param name="palette"></param>
        /// <param name="imageSourceDpi"></param>
        /// <returns></returns>
        private static ImageSource ConvertImageSource(BitmapSource imageSource, PixelFormat pixelFormat, BitmapPalette palette, double imageSourceDpi)
        {
            // Make sure we have an imageSource
            if (imageSource == null) return null;

            // Create the image source
            var image = new FormatConvertedBitmap();
            // FormatConvertedBitmap takes its settings only between BeginInit and EndInit and
            // cannot be changed after EndInit.
            image.BeginInit();

            image.Source = imageSource;
            image.DestinationPalette = palette;
            image.DestinationFormat = pixelFormat;

            image.EndInit();
            return image;
        }

        /// <summary>
        /// Only Rendering and BeforeRendering are raised to viewers through AddSceneViewer. The
        /// rest are for external subscribers.
        /// </summary>
        public event EventHandler Rendering, RenderingDone, BeforeRendering, AfterRendering, RenderWindowMouseEnter;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #endregion

    }
}
