/*
 * Holds one mesh's Direct3D 9 vertex buffer, optional index buffer and vertex declaration,
 * together with the counts needed to draw them. Callers share it through a reference count and
 * bind it with SetBuffers before Draw. Dispose releases the buffers and raises the Disposed event.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D9;
using SharpDX;
using System.Threading;

namespace LorsaRa.Modelling.Sharpdx.Scene
{
    public class VerticesStorage : IDisposable
    {
        public VertexBuffer VertexBuffer = null;
        public IndexBuffer IndexBuffer = null;
        public PrimitiveType PrimitiveType = PrimitiveType.TriangleList;
        public VertexDeclaration VertexDeclaration = null;
        public int VertexStride = 0;
        public int VertexCount = 0;
        public int PrimitiveCount = 0;

        /// <summary>
        /// Starts at zero, so a single Ref followed by Unref disposes, and an Unref without any Ref
        /// disposes at once.
        /// </summary>
        private int _refCount;
        public VerticesStorage(
            VertexBuffer vertexBuffer,
            IndexBuffer indexBuffer,
            int vertexStride,
            int vertexCount,
            int primitiveCount,
            PrimitiveType primitiveType,
            VertexDeclaration vertexDeclaration)
        {
            this.VertexBuffer = vertexBuffer;
            this.IndexBuffer = indexBuffer;
            this.VertexStride = vertexStride;
            this.VertexCount = vertexCount;
            this.PrimitiveCount = primitiveCount;
            this.PrimitiveType = primitiveType;
            this.VertexDeclaration = vertexDeclaration;
            this._refCount = 0;

        }

        public void Ref()
        {
            this._refCount++;
        }

        /// <summary>
        /// Passing false lets the count reach zero or below without releasing anything.
        /// </summary>
        public void Unref(bool allowDispose = true)
        {
            this._refCount--;
            if (_refCount <= 0)
            {
                if (allowDispose) Dispose();
            }
        }

        public void SetBuffers(Device device)
        {
            // Binds stream 0 with the stored stride. Without an index buffer, the device's current
            // indices are left as they were.
            device.SetStreamSource(0, VertexBuffer, 0, VertexStride);
            device.VertexDeclaration = VertexDeclaration;
            if (IndexBuffer != null)
                device.Indices = IndexBuffer;
        }


        public void Draw(Device device)
        {
            // Indexed drawing starts at index 0 and vertex 0 and spans all VertexCount vertices.
            // Without indices, PrimitiveCount primitives are drawn from vertex 0.
            if (IndexBuffer != null)
            {
                device.DrawIndexedPrimitive(PrimitiveType, 0, 0, VertexCount, 0, PrimitiveCount);
            }
            else
            {
                device.DrawPrimitives(PrimitiveType, 0, PrimitiveCount);
            }
        }

        public void Dispose()
        {
            // Each resource is nulled after release, so a second call disposes nothing more but
            // raises Disposed again.
            if (VertexBuffer != null)
            {
                VertexBuffer.Dispose();
                VertexBuffer = null;
            }

            if (IndexBuffer != null)
            {
                IndexBuffer.Dispose();
                IndexBuffer = null;
            }

            if (VertexDeclaration != null)
            {
                VertexDeclaration.Dispose();
                VertexDeclaration = null;
            }

            if (DisposedEvent != null)
            {
                DisposedEvent(this, EventArgs.Empty);
            }
        }

        private EventHandler<EventArgs> DisposedEvent;

        public event EventHandler<EventArgs> Disposed
        {
            add
            {
                // Lock-free subscription: the combined delegate is swapped in only if no other
                // thread changed DisposedEvent since it was read; otherwise the loop retries with
                // the new value.
                EventHandler<EventArgs> handler = DisposedEvent;
                EventHandler<EventArgs> comparand;
                do
                {
                    comparand = handler;
                    handler = Interlocked.CompareExchange<EventHandler<EventArgs>>
                        (ref DisposedEvent, (EventHandler<EventArgs>)Delegate.Combine(comparand, value), comparand);
                } while (handler != comparand);
            }
            remove
            {
                EventHandler<EventArgs> handler = DisposedEvent;
                EventHandler<EventArgs> comparand;
                do
                {
                    comparand = handler;
                    handler = Interlocked.CompareExchange<EventHandler<EventArgs>>
                        (ref DisposedEvent, (EventHandler<EventArgs>)Delegate.Remove(comparand, value), comparand);
                } while (handler != comparand);
            }
        }
    }
}
