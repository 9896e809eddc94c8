// Stand-in for SharpDX.Direct3D9: no Direct3D 9 device is there, so it has no adapter and supports no device type,
// format or multisampling (D3DERR_NOTAVAILABLE); the program then draws with its WPF backend.
using System;

namespace SharpDX.Direct3D9
{
    /// <summary>
    /// These are fixed values, not queried from any hardware.
    /// </summary>
    public class Capabilities
    {
        public DeviceCaps DeviceCaps { get; } = DeviceCaps.HWTransformAndLight;
        public int MaxTextureWidth { get; } = 8192;
        public int MaxTextureHeight { get; } = 8192;
        public float MaxPointSize { get; } = 256f;
        public int SimultaneousRTCount { get; } = 1;
    }

    public class Direct3D : ComObject
    {
        private static readonly Result NotAvailable = new Result(unchecked((int)0x8876086A));

        public int AdapterCount => 0;

        /// <summary>
        /// Returns these capabilities for any adapter index, where Direct3D 9 fails for an adapter
        /// that does not exist.
        /// </summary>
        public Capabilities GetDeviceCaps(int adapter, DeviceType deviceType) => new Capabilities();

        public bool CheckDeviceType(int adapter, DeviceType deviceType, Format adapterFormat, Format backBufferFormat, bool windowed, out Result result)
        {
            result = NotAvailable;
            return false;
        }

        public bool CheckDepthStencilMatch(int adapter, DeviceType deviceType, Format adapterFormat, Format renderTargetFormat, Format depthStencilFormat, out Result result)
        {
            result = NotAvailable;
            return false;
        }

        public bool CheckDeviceMultisampleType(int adapter, DeviceType deviceType, Format surfaceFormat, bool windowed, MultisampleType multisampleType, out int qualityLevels)
        {
            qualityLevels = 0;
            return false;
        }
    }

    public class Direct3DEx : Direct3D { }

    public struct PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public MultisampleType MultiSampleType;
        public int MultiSampleQuality;
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        public bool Windowed;
        public bool EnableAutoDepthStencil;
        public Format AutoDepthStencilFormat;
        public PresentInterval PresentationInterval;
    }
}
