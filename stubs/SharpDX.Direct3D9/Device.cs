// Stand-in for SharpDX.Direct3D9: a device that keeps its render states, targets and viewport, and draws nothing.
using System;
using System.Collections.Generic;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
    public class Device : ComObject
    {
        private readonly Dictionary<RenderState, int> _renderStates = new Dictionary<RenderState, int>();
        private readonly Surface[] _renderTargets = new Surface[4];
        private PresentParameters _presentParameters;

        /// <summary>
        /// Builds a device even though the Direct3D stub reports no adapter, where Direct3D 9 would
        /// fail to create one.
        /// </summary>
        public Device(Direct3D direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
        {
            Reset(presentParameters);
        }

        public Capabilities Capabilities { get; } = new Capabilities();
        public RawViewport Viewport { get; set; }
        public Surface DepthStencilSurface { get; set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void SetRenderState(RenderState state, bool value) => _renderStates[state] = value ? 1 : 0;
        public void SetRenderState(RenderState state, int value) => _renderStates[state] = value;
        public void SetRenderState(RenderState state, float value) => _renderStates[state] = BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
        public void SetRenderState<T>(RenderState state, T value) where T : struct, IConvertible => _renderStates[state] = value.ToInt32(null);

        public T GetRenderState<T>(RenderState state) where T : struct
        {
            // An unset state reads as 0 here, not as the Direct3D 9 default.
            _renderStates.TryGetValue(state, out int value);
            return (T)(object)value;
        }

        public void SetRenderTarget(int index, Surface surface)
        {
            _renderTargets[index] = surface;
            if (index == 0 && surface != null)
                Viewport = surface.FullViewport;
        }
        public Surface GetRenderTarget(int index) => _renderTargets[index];

        public void SetStreamSource(int stream, VertexBuffer vertexBuffer, int offsetInBytes, int stride) { }

        /// <summary>
        /// Handles only the Target flag, filling render target 0 over the viewport; depth and
        /// stencil clears are ignored, unlike Direct3D 9.
        /// </summary>
        public void Clear(ClearFlags clearFlags, RawColorBGRA color, float zdepth, int stencil)
        {
            if ((clearFlags & ClearFlags.Target) != 0)
                _renderTargets[0]?.Fill(color, Viewport);
        }

        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitive(PrimitiveType primitiveType, int baseVertexIndex, int minimumVertexIndex, int numVertices, int startIndex, int primCount) { }
        /// <summary>
        /// Always Ok, whereas a real device can report itself lost here.
        /// </summary>
        public Result TestCooperativeLevel() => Result.Ok;

        public void Reset(params PresentParameters[] presentParameters)
        {
            if (presentParameters.Length > 0)
                _presentParameters = presentParameters[0];
            Viewport = new RawViewport { Width = _presentParameters.BackBufferWidth, Height = _presentParameters.BackBufferHeight, MaxDepth = 1f };
        }
    }

    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, params PresentParameters[] presentParameters)
            : base(direct3D, adapter, deviceType, controlHandle, createFlags, presentParameters) { }
    }
}
