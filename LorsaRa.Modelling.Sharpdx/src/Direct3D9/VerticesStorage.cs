/*
 * Describes one drawable range inside Direct3D 9 buffers: a vertex buffer slice, an optional index
 * buffer slice, the primitive type and count, and a reference-counted vertex declaration. Holders
 * call Ref and Unref, and the storage disposes itself when the count falls to zero. It releases
 * the buffers only if it owns them, then raises Disposed. SetBuffers binds the data before Draw
 * issues the call. The last declaration and index buffer set are kept in static fields to skip
 * repeated state changes until ClearStaticCache forgets them.
 */
using System;

using LorsaRa.Common;

using SharpDX;
using SharpDX.Direct3D9;

namespace LorsaRa.Modelling.Sharpdx.Direct3D9
{
    public class VerticesStorage : IDisposable
    {
        /// <summary>
        /// Starts at 0; the first Ref makes it 1, and the Unref that brings it back to 0 or below
        /// disposes.
        /// </summary>
        private int _refCount;
        /// <summary>
        /// When false, Dispose only drops the buffer references, leaving the buffers for their
        /// owner to release.
        /// </summary>
        private bool _ownsBuffers = false;

        /// <summary>
        /// Shared by every instance: the index buffer and declaration last set through SetBuffers,
        /// compared by reference to skip redundant device calls.
        /// </summary>
        private static IndexBuffer _indexBuffer;
        private static VertexDeclaration _vertexDeclaration;

        public VerticesStorage(VertexBuffer vertexBuffer, IndexBuffer indexBuffer,
            int vertexBufferOffset, int vertexStride, int vertexCount,
            int indexBufferStartIndex, int indicesCount,
            int primitiveCount, PrimitiveType primitiveType,
            Reference<VertexDeclaration> vertexDeclaration,
            bool ownsBuffers)
        {
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            VertexStride = vertexStride;
            VertexCount = vertexCount;
            VertexBufferOffset = vertexBufferOffset;
            PrimitiveCount = primitiveCount;
            PrimitiveType = primitiveType;
            IndicesCount = indicesCount;
            VertexDeclaration = vertexDeclaration;
            IndexBufferStartIndex = indexBufferStartIndex;
            _ownsBuffers = ownsBuffers;
            // Takes a reference on the declaration, given back in Dispose; a null declaration
            // throws here.
            vertexDeclaration.Ref();

            _refCount = 0;
        }

        /// <summary>
        /// Non-indexed variant: with no index buffer, Draw uses DrawPrimitives and LockIndexBuffer
        /// cannot be used.
        /// </summary>
        public VerticesStorage(VertexBuffer vertexBuffer,
            int vertexBufferOffset, int vertexStride, int vertexCount,
            int primitiveCount, PrimitiveType primitiveType,
            Reference<VertexDeclaration> vertexDeclaration,
            bool ownsBuffers)
        {
            IndexBuffer = null;
            IndicesCount = 0;
            IndexBufferStartIndex = 0;
            VertexBuffer = vertexBuffer;
            VertexStride = vertexStride;
            VertexCount = vertexCount;
            VertexBufferOffset = vertexBufferOffset;
            PrimitiveCount = primitiveCount;
            PrimitiveType = primitiveType;
            VertexDeclaration = vertexDeclaration;
            _ownsBuffers = ownsBuffers;
            vertexDeclaration.Ref();

            _refCount = 0;
        }


        public event EventHandler<EventArgs> Disposed;

        public VertexBuffer VertexBuffer
        {
            get;
            private set;
        }

        public IndexBuffer IndexBuffer
        {
            get;
            private set;
        }

        public PrimitiveType PrimitiveType
        {
            get;
            private set;
        }

        public Reference<VertexDeclaration> VertexDeclaration
        {
            get;
            private set;
        }

        public int VertexStride
        {
            get;
            private set;
        }

        public int VertexCount
        {
            get;
            private set;
        }

        public int VertexBufferOffset
        {
            get;
            private set;
        }

        public int IndexBufferStartIndex
        {
            get;
            private set;
        }

        public int PrimitiveCount
        {
            get;
            private set;
        }

        public int IndicesCount
        {
            get;
            private set;
        }

        public void Ref()
        {
            _refCount++;
        }

        /// <summary>
        /// After two Ref calls, the first Unref leaves 1 and the second disposes. With allowDispose
        /// false the count still drops, but the storage stays alive even at zero.
        /// </summary>
        public void Unref(bool allowDispose = true)
        {
            _refCount--;
            if (_refCount <= 0 & allowDispose)
            {
                Dispose();
            }
        }

        public void SetBuffers(Device device)
        {
            // The stream source, with its offset in bytes, is set on every call; only the
            // declaration and indices are cached.
            device.SetStreamSource(0, VertexBuffer, VertexBufferOffset, VertexStride);
            var vd = VertexDeclaration.Value;
            if (_vertexDeclaration != vd)
            {
                device.VertexDeclaration = vd;
                _vertexDeclaration = vd;
            }

            // A null index buffer leaves the device's indices untouched.
            if (IndexBuffer != null && _indexBuffer != IndexBuffer)
            {
                device.Indices = IndexBuffer;
                _indexBuffer = IndexBuffer;
            }
        }

        /// <summary>
        /// Expects SetBuffers to have run first. The indexed draw uses base and minimum vertex
        /// index 0 with VertexCount vertices, starting at IndexBufferStartIndex.
        /// </summary>
        public void Draw(Device device)
        {
            if (IndexBuffer != null)
            {
                device.DrawIndexedPrimitive(PrimitiveType, 0, 0, VertexCount, IndexBufferStartIndex, PrimitiveCount);
            }
            else
            {
                device.DrawPrimitives(PrimitiveType, 0, PrimitiveCount);
            }
        }

        public DataStream LockVertexBuffer()
        {
            // Locks only this storage's bytes: offset 64 with 100 vertices of stride 32 locks
            // 3,200 bytes starting at byte 64. Pair with UnLockVertexBuffer.
            return VertexBuffer.Lock(VertexBufferOffset, VertexCount * VertexStride, LockFlags.None);
        }

        public DataStream LockIndexBuffer()
        {
            // Start index and count are turned into bytes by the index size, 16-bit for Index16
            // and 32-bit otherwise; only for storages with an index buffer.
            if(IndexBuffer.Description.Format == Format.Index16)
            { 
                return IndexBuffer.Lock(IndexBufferStartIndex * BufferManager.SizeOfShort, IndicesCount * BufferManager.SizeOfShort, LockFlags.None);
            }
            else
            {
                return IndexBuffer.Lock(IndexBufferStartIndex * BufferManager.SizeOfInt, IndicesCount * BufferManager.SizeOfInt, LockFlags.None);
            }
        }

        public void UnLockVertexBuffer()
        {
            VertexBuffer.Unlock();
        }

        public void UnLockIndexBuffer()
        {
            IndexBuffer.Unlock();
        }

        /// <summary>
        /// References are nulled so a repeated call skips the releases, though Disposed is raised
        /// again on each call.
        /// </summary>
        public void Dispose()
        {
            if (VertexBuffer != null)
            {
                if (_ownsBuffers)
                {
                    VertexBuffer.Dispose();
                }
                VertexBuffer = null;
            }

            if (IndexBuffer != null)
            {
                if (_ownsBuffers)
                {
                    IndexBuffer.Dispose();
                }
                IndexBuffer = null;
            }

            if (VertexDeclaration != null)
            {
                VertexDeclaration.Deref();
                VertexDeclaration = null;
            }

            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called by the control after each rendered frame, so cached bindings never carry over to
        /// the next frame or a new device.
        /// </summary>
        public static void ClearStaticCache()
        {
            _indexBuffer = null;
            _vertexDeclaration = null;
        }
    }
}
