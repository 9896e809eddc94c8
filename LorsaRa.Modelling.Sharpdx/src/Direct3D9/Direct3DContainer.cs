/*
 * Owns a Direct3D9 factory object and makes one process-wide choice between the extended
 * Direct3DEx interface and the plain Direct3D interface. That choice also sets the resource pool:
 * Default for Direct3DEx and Managed otherwise. Other code reads the pool through Pool. Initialize
 * creates the object, then adds hardware or software vertex processing to the create flags based
 * on the adapter's caps. Holders share the container through Ref and Deref, and the last Deref
 * disposes it when the constructor asked for that.
 */
using System;
using LorsaRa.Common;
using SharpDX;
using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9;

public class Direct3DContainer : IDisposable
{
    private int _refCounter;
    private bool _disposed;
    private bool _disposeAfterLastDeref;
    private Direct3D _direct3D;
    private DirectXStatus _status;
    /// <summary>
    /// Static, so every instance shares it. It stays null until the first Initialize picks an
    /// interface, and later Initialize calls reuse that recorded choice.
    /// </summary>
    private static bool? _useDeviceEx;

    /// <summary>
    /// FpuPreserve and Multithreaded are always present; Initialize ORs exactly one
    /// vertex-processing flag onto them.
    /// </summary>
    private CreateFlags _createFlags = CreateFlags.FpuPreserve | CreateFlags.Multithreaded;
    /// <summary>
    /// Static like _useDeviceEx, so the UseDeviceEx setter changes the Pool value seen by every
    /// instance.
    /// </summary>
    private static Pool _pool;

    static Direct3DContainer()
    {
        _pool = Pool.Managed;
    }

    public Direct3DContainer(bool disposeAfterLastDeref)
    {
        _disposeAfterLastDeref = disposeAfterLastDeref;
    }

    public Direct3D Direct3D
    {
        get { return _direct3D; }
    }

    public DirectXStatus DirectXStatus
    {
        get { return _status; }
        set { _status = value; }
    }

    public bool UseDeviceEx
    {
        get { return _useDeviceEx.HasValue && _useDeviceEx.Value; }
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

    public CreateFlags CreateFlags
    {
        get { return _createFlags; }
    }

    public Pool Pool
    {
        get { return _pool; }
    }

    public void Ref()
    {
        _refCounter++;
    }

    /// <summary>
    /// The counter never drops below zero. A Deref without a matching Ref still counts as reaching
    /// zero and disposes when disposeAfterLastDeref was passed as true.
    /// </summary>
    public void Deref()
    {
        _refCounter--;
        if (_refCounter < 0)
        {
            _refCounter = 0;
        }
        if ((_refCounter == 0) && _disposeAfterLastDeref)
        {
            Dispose();
        }
    }

    public bool Initialize()
    {
        if (_direct3D != null)
        {
            throw new InvalidOperationException("Direct3d already initialized.");
        }

        // Once a choice is recorded, a failure is not retried with the other interface and is
        // reported as Unavailable_Unknown.
        if (_useDeviceEx.HasValue == true)
        {
            try
            {
                if (_useDeviceEx.Value == true)
                {
                    _direct3D = new Direct3DEx();
                }
                else
                {
                    _direct3D = new Direct3D();
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                DirectXStatus = DirectXStatus.Unavailable_Unknown;
                return false;
            }
        }
        else
        {
            try
            {
                // Select the necessary technique for rendering the current scene - Direct3DEx or Direct3D
                _direct3D = new Direct3DEx();
                UseDeviceEx = true;
            }
            catch (Exception)
            {
                // If plain Direct3D also fails, a SharpDXException is reported as
                // Unavailable_MissingDirectX and any other exception as Unavailable_Unknown.
                try
                {
                    _direct3D = new Direct3D();
                    UseDeviceEx = false;
                }
                catch (SharpDXException ex)
                {
                    ApplicationLog.Instance.AddException(ex);
                    DirectXStatus = DirectXStatus.Unavailable_MissingDirectX;
                    return false;
                }
                catch (Exception ex)
                {
                    ApplicationLog.Instance.AddException(ex);
                    DirectXStatus = DirectXStatus.Unavailable_Unknown;
                    return false;
                }
            }
        }

        try
        {
            // Check for hardware vertex processing. Doing software vertex
            // processing will kill performance real fast for large scenes.
            if ((Direct3D.GetDeviceCaps(0, DeviceType.Hardware).DeviceCaps & DeviceCaps.HWTransformAndLight) != 0)
            {
                _createFlags |= CreateFlags.HardwareVertexProcessing;
            }
            else
            {
                _createFlags |= CreateFlags.SoftwareVertexProcessing;
            }
        }
        catch (Exception ex)
        {
            // Caps are read for adapter 0 only. On failure the new object is released so the field
            // is null again and Initialize can be called afresh.
            ApplicationLog.Instance.AddException(ex);
            DirectXStatus = DirectXStatus.Unavailable_Unknown;
            ReleaseDirect3D();
            return false;
        }

        return true;
    }

    public void Dispose()
    {
        // Repeated Dispose calls, including one made by Deref, release the Direct3D object only
        // once.
        if (_disposed == true)
        {
            return;
        }
        ReleaseDirect3D();
        _disposed = true;
    }

    /// <summary>
    /// Setting the field back to null is what lets Initialize run again without throwing its
    /// already-initialized exception.
    /// </summary>
    public void ReleaseDirect3D()
    {
        if ((_direct3D != null) && (_direct3D.IsDisposed == false))
        {
            _direct3D.Dispose();
            _direct3D = null;
        }
    }

    private static void OnLogMemoryLeakWarning(string message)
    {
        throw new Exception(message);
    }
}
