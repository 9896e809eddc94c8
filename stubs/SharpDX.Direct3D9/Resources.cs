// Stand-in for SharpDX.Direct3D9: buffers, textures and surfaces over memory of their own.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
    internal sealed class Memory : IDisposable
    {
        public Memory(int size)
        {
            Size = size;
            // The memory starts zeroed, whereas Direct3D 9 leaves new buffer and texture contents
            // undefined.
            Pointer = Utilities.AllocateClearedMemory(Math.Max(size, 1));
        }

        public IntPtr Pointer { get; private set; }
        public int Size { get; }

        public DataStream Lock(int offset, int size) => new DataStream(Pointer + offset, size == 0 ? Size - offset : size, true, true);

        public void Dispose()
        {
            if (Pointer != IntPtr.Zero)
                Utilities.FreeMemory(Pointer);
            Pointer = IntPtr.Zero;
        }
    }

    public struct VertexBufferDescription
    {
        public int SizeInBytes;
    }

    public struct IndexBufferDescription
    {
        public Format Format;
        public int Size;
    }

    public class VertexBuffer : ComObject
    {
        private readonly Memory _memory;

        public VertexBuffer(Device device, int sizeInBytes, Usage usage, VertexFormat format, Pool pool)
        {
            _memory = new Memory(sizeInBytes);
            Description = new VertexBufferDescription { SizeInBytes = sizeInBytes };
        }

        public VertexBufferDescription Description { get; }

        /// <summary>
        /// Lock flags are ignored and every lock hands out a stream over the same memory; Unlock
        /// does nothing.
        /// </summary>
        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags) => _memory.Lock(offsetToLock, sizeToLock);
        public void Unlock() { }

        protected override void Dispose(bool disposing)
        {
            _memory.Dispose();
            base.Dispose(disposing);
        }
    }

    public class IndexBuffer : ComObject
    {
        private readonly Memory _memory;

        public IndexBuffer(Device device, int sizeInBytes, Usage usage, Pool pool, bool sixteenBit)
        {
            _memory = new Memory(sizeInBytes);
            Description = new IndexBufferDescription { Size = sizeInBytes, Format = sixteenBit ? Format.Index16 : Format.Unknown };
        }

        public IndexBufferDescription Description { get; }

        public DataStream Lock(int offsetToLock, int sizeToLock, LockFlags lockFlags) => _memory.Lock(offsetToLock, sizeToLock);
        public void Unlock() { }

        protected override void Dispose(bool disposing)
        {
            _memory.Dispose();
            base.Dispose(disposing);
        }
    }

    public struct VertexElement
    {
        private readonly short _stream, _offset;
        private readonly DeclarationType _type;
        private readonly DeclarationUsage _usage;
        private readonly byte _usageIndex;

        public VertexElement(short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usageIndex)
        {
            _stream = stream;
            _offset = offset;
            _type = type;
            _usage = usage;
            _usageIndex = usageIndex;
        }

        public static readonly VertexElement VertexDeclarationEnd = new VertexElement(255, 0, default, default, default, 0);
    }

    public class VertexDeclaration : ComObject
    {
        public VertexDeclaration(Device device, VertexElement[] elements) { }
    }

    public class BaseTexture : ComObject { }

    public delegate Color4 Fill2DCallback(Vector2 coordinate, Vector2 texelSize);

    public class Texture : BaseTexture
    {
        private readonly Memory _memory;
        private readonly int _width, _height;
        private readonly Format _format;

        /// <summary>
        /// Level count, usage and pool are ignored: the texture has a single level of width times
        /// height pixels.
        /// </summary>
        public Texture(Device device, int width, int height, int levelCount, Usage usage, Format format, Pool pool)
        {
            _width = width;
            _height = height;
            _format = format;
            _memory = new Memory(width * height * Surface.BytesPerPixel(format));
        }

        /// <summary>
        /// Any level gives the full-size level 0, unlike Direct3D 9, where each further level
        /// halves the size.
        /// </summary>
        public Surface GetSurfaceLevel(int level) => new Surface(_memory.Pointer, _width, _height, _format, null);

        /// <summary>
        /// Only level 0 is filled, whereas D3DX fills every mip level.
        /// </summary>
        public void Fill(Fill2DCallback callback)
        {
            using (var surface = GetSurfaceLevel(0))
                for (int y = 0; y < _height; y++)
                    for (int x = 0; x < _width; x++)
                    {
                        var c = callback(new Vector2((x + 0.5f) / _width, (y + 0.5f) / _height), new Vector2(1f / _width, 1f / _height));
                        surface.SetPixel(x, y, new RawColorBGRA(ToByte(c.Blue), ToByte(c.Green), ToByte(c.Red), ToByte(c.Alpha)));
                    }
        }

        public static Texture FromFile(Device device, string fileName) => FromMemory(device, File.ReadAllBytes(fileName));

        /// <summary>
        /// Always makes a one-level A8R8G8B8 texture at the image's own size, where D3DX by default
        /// builds a mipmap chain and rounds sizes up to powers of two.
        /// </summary>
        public static Texture FromMemory(Device device, byte[] buffer)
        {
            using (var stream = new MemoryStream(buffer))
            using (var image = new Bitmap(stream))
            {
                var texture = new Texture(device, image.Width, image.Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
                var data = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < image.Height; y++)
                    Utilities.CopyMemory(texture._memory.Pointer + y * image.Width * 4, data.Scan0 + y * data.Stride, image.Width * 4);
                image.UnlockBits(data);
                return texture;
            }
        }

        private static byte ToByte(float value) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);

        protected override void Dispose(bool disposing)
        {
            _memory.Dispose();
            base.Dispose(disposing);
        }
    }

    public class Surface : ComObject
    {
        private readonly IntPtr _pixels;
        private readonly Memory _memory;
        private readonly int _width, _height, _pitch;
        private readonly Format _format;

        internal Surface(IntPtr pixels, int width, int height, Format format, Memory memory)
        {
            _pixels = pixels;
            _width = width;
            _height = height;
            _format = format;
            _pitch = width * BytesPerPixel(format);
            _memory = memory;
        }

        internal RawViewport FullViewport => new RawViewport { Width = _width, Height = _height, MaxDepth = 1f };

        internal static int BytesPerPixel(Format format) => format == Format.A4R4G4B4 ? 2 : 4;

        public static Surface CreateRenderTarget(Device device, int width, int height, Format format, MultisampleType multiSampleType, int multiSampleQuality, bool lockable)
        {
            var memory = new Memory(width * height * BytesPerPixel(format));
            return new Surface(memory.Pointer, width, height, format, memory);
        }

        public DataRectangle LockRectangle(LockFlags flags, out DataStream stream)
        {
            stream = new DataStream(_pixels, _pitch * _height, true, true);
            return new DataRectangle(_pixels, _pitch);
        }

        public void UnlockRectangle() { }

        /// <summary>
        /// Ignores the format argument and always writes PNG, reading A8R8G8B8 with alpha and any
        /// other format as 32-bit RGB.
        /// </summary>
        public static DataStream ToStream(Surface surface, ImageFileFormat format)
        {
            var pixelFormat = surface._format == Format.A8R8G8B8 ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb;
            using (var image = new Bitmap(surface._width, surface._height, surface._pitch, pixelFormat, surface._pixels))
            using (var png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                return DataStream.Create(png.ToArray(), true, false);
            }
        }

        internal void Fill(RawColorBGRA color, RawViewport viewport)
        {
            for (int y = Math.Max(0, viewport.Y); y < Math.Min(_height, viewport.Y + viewport.Height); y++)
                for (int x = Math.Max(0, viewport.X); x < Math.Min(_width, viewport.X + viewport.Width); x++)
                    SetPixel(x, y, color);
        }

        internal unsafe void SetPixel(int x, int y, RawColorBGRA color)
        {
            byte* p = (byte*)_pixels + y * _pitch + x * BytesPerPixel(_format);
            if (BytesPerPixel(_format) == 2)
                *(ushort*)p = (ushort)((color.A >> 4 << 12) | (color.R >> 4 << 8) | (color.G >> 4 << 4) | (color.B >> 4));
            else
                *(RawColorBGRA*)p = color;
        }

        protected override void Dispose(bool disposing)
        {
            _memory?.Dispose();
            base.Dispose(disposing);
        }
    }
}
