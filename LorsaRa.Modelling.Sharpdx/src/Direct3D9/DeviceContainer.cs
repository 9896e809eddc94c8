/*
 * Owns one Direct3D 9 device together with its present parameters, a hidden window that supplies
 * the device window handle, and caches of textures and effects tied to that device. Callers share
 * it by reference counting, and with disposeAfterLastDeref set, a count of zero in Deref disposes
 * it. RequestBackBufferSize sets the back buffer size before Initialize creates the device, and
 * afterwards grows it through a device Reset framed by the lost and reset notifications. A
 * BufferManager is created after each successful Initialize, and ReleaseDevice disposes the cached
 * textures and effects through FireDeviceDestroyed.
 */
namespace LorsaRa.Modelling.Sharpdx.Direct3D9
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Interop;
  using LorsaRa.Common;
  using LorsaRa.Common.Events;
  using D3D = SharpDX.Direct3D9;

  public class DeviceContainer : IDisposable
  {
    private BufferManager _bufferManager;

    private bool _disposed;
    /// <summary>
    /// When true, the count reaching zero in Deref disposes this container.
    /// </summary>
    private bool _disposeAfterLastDeref;
    private int _refereceCounter;

    private D3D.Device _device;
    private D3D.PresentParameters _presentParameters;

    private MultisampleMode[] _supportedMultiSampleModes;

    private HwndSource _deviceWindow;

    private MeshCache _meshCache;
    /// <summary>
    /// Lost and reset listeners are stored in SubscribersTable rather than plain delegates;
    /// FireDeviceLostEvent and FireDeviceResetEvent run their handlers.
    /// </summary>
    private SubscribersTable<EventHandler> _deviceResetSubscribers = new SubscribersTable<EventHandler>();
    private SubscribersTable<EventHandler> _deviceLostSubscribers = new SubscribersTable<EventHandler>();

    /// <summary>
    /// Resources keyed by caller-chosen objects; textures are disposed on device loss and on
    /// destruction, effects only on destruction, and the affected dictionary is cleared then.
    /// </summary>
    private Dictionary<object, D3D.Texture> _textureCache = new Dictionary<object, D3D.Texture>();
    private Dictionary<object, D3D.Effect> _effectCache = new Dictionary<object, D3D.Effect>();

    public DeviceContainer(bool disposeAfterLastDeref, bool enableAutoDepthStencil, MultisampleMode multisampleMode)
    {
      _disposeAfterLastDeref = disposeAfterLastDeref;

      _presentParameters = new D3D.PresentParameters();
      _presentParameters.SwapEffect = D3D.SwapEffect.Discard;
      _presentParameters.Windowed = true;
      _presentParameters.BackBufferFormat = D3D.Format.X8R8G8B8;
      _presentParameters.AutoDepthStencilFormat = D3D.Format.D24S8;
      _presentParameters.PresentationInterval = unchecked((D3D.PresentInterval)(0x80000000));

      _presentParameters.MultiSampleType = (D3D.MultisampleType)multisampleMode.Type;
      // Modes from UpdateUsableMultiSampleModes carry the quality level count reported by
      // Direct3D, whose valid qualities run from 0 to count - 1; a count of 4 becomes quality 3,
      // and 0 stays 0.
      _presentParameters.MultiSampleQuality = Math.Max(0, multisampleMode.Quality - 1);
      _presentParameters.EnableAutoDepthStencil = enableAutoDepthStencil;

      // Empty until UpdateUsableMultiSampleModes fills it.
      _supportedMultiSampleModes = new MultisampleMode[0];

      _meshCache = new MeshCache();
    }

    public DeviceContainer(bool disposeAfterLastDeref, bool enableAutoDepthStencil = true)
      : this(disposeAfterLastDeref, enableAutoDepthStencil, new MultisampleMode())
    { }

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

    public event EventHandler DeviceDestroyed;

    public event EventHandler DeviceInitialized;

    public D3D.Device Device
    {
      get
      {
        return _device;
      }
    }

    public D3D.PresentParameters PresentParameters
    {
      get
      {
        return _presentParameters;
      }
    }

    public MultisampleMode[] SupportedMultisampleModes
    {
      get
      {
        return _supportedMultiSampleModes;
      }
    }

    public MeshCache MeshCache
    {
      get
      {
        return _meshCache;
      }
    }

    public BufferManager BufferManager
    {
      get
      {
        return _bufferManager;
      }
    }

    public Dictionary<object, D3D.Texture> TextureCache
    {
      get
      {
        return _textureCache;
      }
    }

    public Dictionary<object, D3D.Effect> EffectCache
    {
      get
      {
        return _effectCache;
      }
    }

    public void Ref()
    {
      _refereceCounter++;
    }

    /// <summary>
    /// The count never drops below zero, and disposal happens whenever it is zero with the flag
    /// set, even if Ref was never called, as IsSupported relies on.
    /// </summary>
    public void Deref()
    {
      if (_refereceCounter > 0)
      {
        _refereceCounter--;
      }

      if (_refereceCounter == 0 && _disposeAfterLastDeref)
      {//Device only for one view, destroy after last deference
        Dispose();
      }
    }

    /// <summary>
    /// Refuses while references remain, and a second call returns at once; the device, which
    /// presents to the window's handle, is released before the window is disposed.
    /// </summary>
    public void Dispose()
    {
      if (_disposed)
      {
        return;
      }

      if (_refereceCounter > 0)
      {
        throw new InvalidOperationException("Remove all references before disposing.");
      }

      ReleaseDevice();

      if (_deviceWindow != null)
      {
        _deviceWindow.Dispose();
        _deviceWindow = null;
      }

      //set dispose flag
      _disposed = true;
    }

    /// <summary>
    /// Returns false without raising any event while DirectX is not available, and throws if a
    /// device already exists. Adapter 0 is checked for the back buffer and depth-stencil formats
    /// before a hardware device is created, as a DeviceEx when the container asks for one.
    /// </summary>
    public bool Initialize(Direct3DContainer direct3DContainer)
    {
      if (_device != null)
      {
        throw new InvalidOperationException("Device already initialized.");
      }
      if (direct3DContainer.DirectXStatus != DirectXStatus.Available)
      {
        return false;
      }

      D3D.DeviceType deviceType = D3D.DeviceType.Hardware;
      D3D.Format adapterFormat = D3D.Format.X8R8G8B8;

      // Does card support the back buffer format on this adapter format?
      SharpDX.Result formatSupported;
      if (!direct3DContainer.Direct3D.CheckDeviceType(0, deviceType, adapterFormat, this._presentParameters.BackBufferFormat, true, out formatSupported))
      {
        ApplicationLog.Instance.AddEntry("Direct3D.CheckDeviceType failed");
        // DeviceInitialized is raised on failure as well as success, so handlers must check Device
        // to learn the outcome.
        if(DeviceInitialized != null)
        {
          DeviceInitialized(this, EventArgs.Empty);
        }
        return false;
      }

      //test combination of depth/stencil buffers
      if (!direct3DContainer.Direct3D.CheckDepthStencilMatch(0, deviceType, adapterFormat, _presentParameters.BackBufferFormat, _presentParameters.AutoDepthStencilFormat, out formatSupported))
      {
        ApplicationLog.Instance.AddEntry("Direct3D.CheckDepthStencilMatch failed");
        if (DeviceInitialized != null)
        {
          DeviceInitialized(this, EventArgs.Empty);
        }
        return false;
      }

      try
      {
        if (direct3DContainer.UseDeviceEx)
        {
          _device = new D3D.DeviceEx((D3D.Direct3DEx)direct3DContainer.Direct3D, 0, deviceType, this._presentParameters.DeviceWindowHandle, direct3DContainer.CreateFlags, this._presentParameters);
        }
        else
        {
          _device = new D3D.Device(direct3DContainer.Direct3D, 0, deviceType, this._presentParameters.DeviceWindowHandle, direct3DContainer.CreateFlags, this._presentParameters);
        }
      }
      catch (SharpDX.SharpDXException e)
      {
        // Creation errors are logged and swallowed; Device stays null and Initialize returns
        // false.
        ApplicationLog.Instance.AddException(e);
      }
      if (DeviceInitialized != null)
      {
        DeviceInitialized(this, EventArgs.Empty);
      }
      if (_device != null)
      {
        // The buffer manager exists only after a successful creation and is replaced by a fresh
        // one each time.
        _bufferManager = new BufferManager(this, direct3DContainer);
      }
      return _device != null;
    }

    /// <summary>
    /// Whenever a device was held, the destroyed notification follows, along with disposal of the
    /// cached textures and effects.
    /// </summary>
    public void ReleaseDevice()
    {
      if (_device != null)
      {
        if (_device.IsDisposed == false)
        {
          _device.Dispose();
          _device = null;
        }

        FireDeviceDestroyed();
      }
    }

    /// <summary>
    /// Requests the back buffer size.
    /// </summary>
    /// <param name="width">The width.</param>
    /// <param name="height">The height.</param>
    /// <remarks>Can only be present method to request a larger back buffer size!</remarks>
    public void RequestBackBufferSize(int width, int height)
    {
      if (_presentParameters.BackBufferWidth == width && _presentParameters.BackBufferHeight == height)
      {
        return;
      }
      else if (_refereceCounter > 1 && _presentParameters.BackBufferWidth >= width && _presentParameters.BackBufferHeight >= height)
      {//not the only reference and device is already large enough
        return;
      }
      else if (_device == null)
      {
        // Before the device exists the size is set exactly, even if smaller, and a hidden window
        // of that size replaces any earlier one to provide the device window handle.
        HwndSource hw = new HwndSource(0, 0, 0, 0, 0, width, height, "SharpDXControl", IntPtr.Zero);
        if (_deviceWindow != null)
        {
          _deviceWindow.Dispose();
        }
        _deviceWindow = hw;

        _presentParameters.BackBufferWidth = width;
        _presentParameters.BackBufferHeight = height;
        _presentParameters.DeviceWindowHandle = hw.Handle;
        return;
      }
      else if (_presentParameters.EnableAutoDepthStencil == false)
      {//cannot reset automatically when AutoDepthStencil = false
        return;
      }

      //fire device lost event so 
      FireDeviceLostEvent();
      //back buffer size increase.
      _presentParameters.BackBufferWidth = Math.Max(_presentParameters.BackBufferWidth, width);
      _presentParameters.BackBufferHeight = Math.Max(_presentParameters.BackBufferHeight, height);

      // Listeners free device-dependent resources before Reset and recreate them after it, because
      // Direct3D 9 resets a device only after such resources are released.
      _device.Reset(this._presentParameters);

      FireDeviceResetEvent();
    }

    /// <summary>
    /// Runs the lost listeners, then drops all cached textures and tells every cached effect the
    /// device is lost; the textures are not recreated on reset.
    /// </summary>
    public void FireDeviceLostEvent()
    {
      foreach (EventHandler item in _deviceLostSubscribers.Handlers)
      {
        item(this, EventArgs.Empty);
      }

      DisposeTextures();
      foreach (D3D.Effect effect in _effectCache.Values)
      {
        effect.OnLostDevice();
      }
    }

    /// <summary>
    /// The null-conditional call allows having no handlers; cached effects are disposed and both
    /// caches emptied, so later lookups miss.
    /// </summary>
    public void FireDeviceDestroyed()
    {
      DeviceDestroyed?.Invoke(this, EventArgs.Empty);

      DisposeTextures();
      //dispose effects
      foreach (D3D.Effect effect in _effectCache.Values)
      {
        effect.Dispose();
      }
      _effectCache.Clear();
    }

    public void FireDeviceResetEvent()
    {
      foreach (EventHandler item in _deviceResetSubscribers.Handlers)
      {
        item(this, EventArgs.Empty);
      }

      foreach (D3D.Effect effect in _effectCache.Values)
      {
        effect.OnResetDevice();
      }
    }

    /// <summary>
    /// NoMultisampling is always the first entry, and every other type except None and NonMaskable
    /// is added with its quality count when adapter 0 supports it windowed with the back buffer
    /// format. The early returns for a non-Ex Direct3D object or for no adapters leave the stored
    /// array unchanged.
    /// </summary>
    public void UpdateUsableMultiSampleModes(Direct3DContainer d3DContainer)
    {
      List<MultisampleMode> multiSampleModes = new List<MultisampleMode>();
      multiSampleModes.Add(MultisampleMode.NoMultisampling);

      D3D.Direct3D direc3dObj = d3DContainer.Direct3D;

      if (direc3dObj is D3D.Direct3DEx == false)
      {
        return;
      }

      if (direc3dObj.AdapterCount == 0)
      {
        return;
      }

      foreach (D3D.MultisampleType type in Enum.GetValues(typeof(D3D.MultisampleType)))
      {
        if (type == D3D.MultisampleType.None || type == D3D.MultisampleType.NonMaskable)
        {
          continue;
        }

        int quality;
        if (direc3dObj.CheckDeviceMultisampleType(0, D3D.DeviceType.Hardware, PresentParameters.BackBufferFormat, true, type, out quality))
        {
          multiSampleModes.Add(new MultisampleMode((int)type, quality));
        }
      }

      _supportedMultiSampleModes = multiSampleModes.ToArray();
    }

    /// <summary>
    /// Allowed only before the device exists, because these values are used when it is created;
    /// quality is converted as in the constructor.
    /// </summary>
    public void SetMultisampleMode(MultisampleMode multisampleMode)
    {
      if (_device != null)
      {
        throw new InvalidOperationException("SwapchainDescription can be changed only until device is created");
      }

      _presentParameters.MultiSampleType = (D3D.MultisampleType)multisampleMode.Type;
      _presentParameters.MultiSampleQuality = Math.Max(0, multisampleMode.Quality - 1);
    }

    /// <summary>
    /// Attempts a full start-up with a 5x5 back buffer and no depth stencil, and any exception
    /// counts as unsupported. The final Deref disposes the temporary device container, whose count
    /// is still zero and which was created to dispose after the last Deref.
    /// </summary>
    public static bool IsSupported()
    {
      bool support = false;
      try
      {
        Direct3DContainer container = new Direct3DContainer(true);
        DeviceContainer deviceContainer = new DeviceContainer(true, false);
        if (container.Initialize())
        {
          deviceContainer.RequestBackBufferSize(5, 5);
          support = deviceContainer.Initialize(container);
        }

        deviceContainer.Deref();
        container.Deref();
      }
      catch
      { }
      return support;
    }

    private void DisposeTextures()
    {
      foreach (D3D.Texture texture in _textureCache.Values)
      {
        texture.Dispose();
      }
      _textureCache.Clear();
    }
  }
}
