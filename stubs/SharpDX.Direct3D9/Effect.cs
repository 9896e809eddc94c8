// Stand-in for SharpDX.Direct3D9: effects that keep their technique, parameter values and blocks, with no shader run.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpDX.Direct3D9
{
    public class EffectHandle : DisposeBase
    {
        public EffectHandle(string name) { Name = name; }

        public string Name { get; }

        protected override void Dispose(bool disposing) { }
    }

    public class ShaderBytecode : DisposeBase
    {
        private ShaderBytecode(byte[] data) { Data = new MemoryStream(data, false); }

        public Stream Data { get; }

        public static ShaderBytecode FromFile(string fileName) => new ShaderBytecode(File.ReadAllBytes(fileName));

        protected override void Dispose(bool disposing) { if (disposing) Data.Dispose(); }
    }

    public class BaseEffect : ComObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private Dictionary<string, object> _block;

        public void SetValue<T>(EffectHandle parameter, T value) => (_block ?? _values)[parameter.Name] = value;
        public void SetTexture(EffectHandle parameter, BaseTexture texture) => SetValue(parameter, texture);

        public void BeginParameterBlock() => _block = new Dictionary<string, object>();

        public EffectHandle EndParameterBlock()
        {
            var handle = new ParameterBlock(_block);
            _block = null;
            return handle;
        }

        public void ApplyParameterBlock(EffectHandle parameterBlock)
        {
            foreach (var pair in ((ParameterBlock)parameterBlock).Values)
                _values[pair.Key] = pair.Value;
        }

        public void DeleteParameterBlock(EffectHandle parameterBlock) => parameterBlock.Dispose();

        private class ParameterBlock : EffectHandle
        {
            public ParameterBlock(Dictionary<string, object> values) : base(null) { Values = values; }

            public Dictionary<string, object> Values { get; }
        }
    }

    public class Effect : BaseEffect
    {
        private Effect(Device device) { Device = device; }

        public Device Device { get; }
        public EffectHandle Technique { get; set; }

        /// <summary>
        /// Reads neither the file nor the flags and compiles nothing, so a missing or invalid
        /// effect file does not fail here as it does in Direct3D.
        /// </summary>
        public static Effect FromFile(Device device, string fileName, ShaderFlags flags) => new Effect(device);

        public static Effect FromStream(Device device, Stream stream, ShaderFlags flags) => new Effect(device);

        /// <summary>
        /// Always reports one pass, whatever the technique.
        /// </summary>
        public int Begin() => 1;
        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
        public void OnLostDevice() { }
        public void OnResetDevice() { }
    }
}
