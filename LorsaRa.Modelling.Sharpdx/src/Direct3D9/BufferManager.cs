/*
 * Packs Direct3D 9 vertex and index data into shared buffers and caches the native vertex
 * declarations built from the scene's VertexDeclaration descriptions. A storage request first
 * makes sure a device exists. It then takes the first shared buffer of the same primitive type
 * with enough room after its used region, or allocates a new one of at least the initial size, and
 * records the storage in that buffer's item. Each item keeps its set of storages and a lazily
 * computed end position, so new data is only ever appended at the end. When a pooled storage
 * raises Disposed it leaves its items, and a buffer left with no storages is disposed and dropped;
 * declarations stay cached until their reference reports disposal.
 */
namespace LorsaRa.Modelling.Sharpdx.Direct3D9
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using LorsaRa.Common;
  using LorsaRa.Common.Collections;
  using LorsaRa.Modelling.Scene.Viewers;
  using System.Runtime.InteropServices;

  using D3D = SharpDX.Direct3D9;

  public class BufferManager
  {
    /// <summary>
    /// Marshal.SizeOf gives the unmanaged sizes, 2 bytes for short and 4 for int, matching the two
    /// Direct3D 9 index sizes.
    /// </summary>
    private static int _sizeOfShort = Marshal.SizeOf(typeof(short));
    private static int _sizeOfInt = Marshal.SizeOf(typeof(int));

    /// <summary>
    /// Tracks which storages live in one shared vertex buffer and where its used region ends; every
    /// offset here is in bytes.
    /// </summary>
    private class VertexBufferItem
    {
      private HashSet<VerticesStorage> _verticesStorages;
      /// <summary>
      /// Byte offset just past the last storage, or -1 when OffsetOfNextFreeByte must recompute it
      /// from the storages.
      /// </summary>
      private int _offsetOfNextFreeByte;


      public VertexBufferItem(D3D.VertexBuffer vertexBuffer, D3D.PrimitiveType primitiveType)
      {
        VertexBuffer = vertexBuffer;
        PrimitiveType = primitiveType;
        _verticesStorages = new HashSet<VerticesStorage>();
        _offsetOfNextFreeByte = -1;
      }

      public D3D.VertexBuffer VertexBuffer { get; private set; }

      public D3D.PrimitiveType PrimitiveType { get; private set; }

      public bool IsEmpty
      {
        get
        {
          return _verticesStorages.Count == 0;
        }
      }

      /// <summary>
      /// When the end offset is known, the new storage is taken to have been placed at that end, so
      /// its own end becomes the new one; while the offset is -1 the lazy getter works it out
      /// later.
      /// </summary>
      public void Add(VerticesStorage storage)
      {
        _verticesStorages.Add(storage);

        if (_offsetOfNextFreeByte >= 0)
        {//update next free offset
          _offsetOfNextFreeByte = ComputeOffset(storage);
        }
      }

      /// <summary>
      /// Only removing the storage whose end equals the cached end invalidates it; a storage
      /// removed from the middle leaves its bytes unused, since new storages are only placed after
      /// the highest remaining one.
      /// </summary>
      public bool Remove(VerticesStorage storage)
      {
        if (_verticesStorages.Remove(storage))
        {
          if (_offsetOfNextFreeByte == ComputeOffset(storage))
          {//was at the end
            _offsetOfNextFreeByte = -1;
          }

          return true;
        }
        return false;
      }

      /// <summary>
      /// Bytes still free after the used region; e.g. a 65535-byte buffer whose end offset is 4800
      /// has 60735 left.
      /// </summary>
      public int RemainingSpace
      {
        get
        {
          return VertexBuffer.Description.SizeInBytes - OffsetOfNextFreeByte;
        }
      }

      /// <summary>
      /// With several storages the end is that of the one with the largest VertexBufferOffset; e.g.
      /// storages at 0 with 100 vertices of stride 32 and at 3200 with 50 vertices give 3200 + 50 *
      /// 32 = 4800.
      /// </summary>
      public int OffsetOfNextFreeByte
      {
        get
        {
          if (_offsetOfNextFreeByte < 0)
          {
            if (_verticesStorages.Count == 0)
            {
              _offsetOfNextFreeByte = 0;
            }
            else if (_verticesStorages.Count == 1)
            {
              _offsetOfNextFreeByte = ComputeOffset(_verticesStorages.First());
            }
            else
            {
              _offsetOfNextFreeByte = ComputeOffset(_verticesStorages.MaxItem(s => s.VertexBufferOffset));
            }
          }
          return _offsetOfNextFreeByte;
        }
      }

      /// <summary>
      /// End of a storage in bytes: its start offset plus vertex count times stride.
      /// </summary>
      private static int ComputeOffset(VerticesStorage storage)
      {
        return storage.VertexBufferOffset + storage.VertexCount * storage.VertexStride;
      }
    }

    /// <summary>
    /// Same bookkeeping for a shared index buffer, but counted in indices: the end value is a start
    /// index plus an index count, not a byte offset.
    /// </summary>
    private class IndexBufferItem
    {
      private int _offsetOfNextFreeByte;
      private HashSet<VerticesStorage> _verticeStorages;

      public IndexBufferItem(D3D.IndexBuffer indexBuffer, D3D.PrimitiveType primitiveType)
      {
        IndexBuffer = indexBuffer;
        PrimitiveType = primitiveType;
        _verticeStorages = new HashSet<VerticesStorage>();
        _offsetOfNextFreeByte = -1;
      }

      public D3D.IndexBuffer IndexBuffer { get; private set; }

      public D3D.PrimitiveType PrimitiveType { get; private set; }

      public int RemainingSpace
      {
        get
        {
          // Converts the buffer's byte size to an index capacity before subtracting the next free
          // index; e.g. 131070 bytes of 16-bit indices hold 65535 indices, and with 600 in use
          // 64935 remain.
          return IndexBuffer.Description.Size / this.SingleIndexSize - OffsetOfNextFreeByte;
        }
      }

      public int OffsetOfNextFreeByte
      {
        get
        {
          if (_offsetOfNextFreeByte < 0)
          {
            if (_verticeStorages.Count == 0)
            {
              _offsetOfNextFreeByte = 0;
            }
            else if (_verticeStorages.Count == 1)
            {
              _offsetOfNextFreeByte = ComputeOffset(_verticeStorages.First());
            }
            else
            {
              _offsetOfNextFreeByte = ComputeOffset(_verticeStorages.MaxItem(s => s.IndexBufferStartIndex));
            }
          }
          return _offsetOfNextFreeByte;
        }
      }

      public int SingleIndexSize
      {
        get
        {
          // Any format other than Index16 is treated as 32-bit, 4 bytes per index.
          return (IndexBuffer.Description.Format == D3D.Format.Index16) ? 2 : 4;
        }
      }

      public bool IsEmpty
      {
        get
        {
          return _verticeStorages.Count == 0;
        }
      }

      /// <summary>
      /// As with vertex items, a known end moves to the end of the added storage, which is assumed
      /// to have been appended there.
      /// </summary>
      public void Add(VerticesStorage storage)
      {
        _verticeStorages.Add(storage);

        if (_offsetOfNextFreeByte >= 0)
        {//update next free offset
          _offsetOfNextFreeByte = ComputeOffset(storage);
        }
      }

      public bool Remove(VerticesStorage storage)
      {
        if (_verticeStorages.Remove(storage))
        {
          if (_offsetOfNextFreeByte == ComputeOffset(storage))
          {//was at the end
            _offsetOfNextFreeByte = -1;
          }

          return true;
        }
        return false;
      }

      private static int ComputeOffset(VerticesStorage storage)
      {
        return storage.IndexBufferStartIndex + storage.IndicesCount;
      }
    }

    /// <summary>
    /// Shared buffers that currently hold at least one storage; an item is removed as soon as it
    /// becomes empty.
    /// </summary>
    private HashSet<VertexBufferItem> _vertexBufferItems;
    private HashSet<IndexBufferItem> _indexBufferItems;
    /// <summary>
    /// Keys rely on VertexDeclaration equality; each value is the single reference handed to every
    /// caller asking for an equal declaration.
    /// </summary>
    private Dictionary<VertexDeclaration, Reference<D3D.VertexDeclaration>> _vertexDeclarationCache;
    /// <summary>
    /// Pooled storages only, mapping each to the items holding its data so disposal can release
    /// them; vertex-only storages have a null index item.
    /// </summary>
    private Dictionary<VerticesStorage, Tuple<VertexBufferItem, IndexBufferItem>> _storageToBufferItem;

    private DeviceContainer _deviceContainer;
    private Direct3DContainer _direct3DContainer;

    public BufferManager(DeviceContainer deviceContainer, Direct3DContainer direct3DContainer)
    {
      ValidationHelper.ValidateNonNullArgument(deviceContainer, "deviceContainer");
      _deviceContainer = deviceContainer;
      _vertexDeclarationCache = new Dictionary<VertexDeclaration, Reference<D3D.VertexDeclaration>>();
      _direct3DContainer = direct3DContainer;

      _vertexBufferItems = new HashSet<VertexBufferItem>();
      _indexBufferItems = new HashSet<IndexBufferItem>();
      _storageToBufferItem = new Dictionary<VerticesStorage, Tuple<VertexBufferItem, IndexBufferItem>>();

      // Minimum sizes for newly allocated shared buffers, in bytes for vertex buffers and in
      // indices for index buffers; being positive, they select the shared-buffer paths in
      // CreateVerticesStorage.
      InitialVertexBufferSize = 65535;
      InitialIndexBufferSize = 65535;
    }

    public static int SizeOfShort
    {
      get
      {
        return _sizeOfShort;
      }
    }

    public static int SizeOfInt
    {
      get
      {
        return _sizeOfInt;
      }
    }

    public int InitialVertexBufferSize
    {
      get;
      private set;
    }

    public int InitialIndexBufferSize
    {
      get;
      private set;
    }

    /// <remarks>Caller must not dispose Reference.Pointer. Object is automatically destroyed when no references left.</remarks>
    public Reference<D3D.VertexDeclaration> GetVertexDeclaration(VertexDeclaration declaration)
    {
      // A device is needed because a new declaration is created on it; a cached reference is
      // returned as is, so equal declarations share one native object.
      ValidationHelper.ValidateNonNullArgument(declaration, "declaration");

      EnsureDevice();

      Reference<D3D.VertexDeclaration> d3dVertexDeclaration = null;

      if (_vertexDeclarationCache.TryGetValue(declaration, out d3dVertexDeclaration))
      {//check if vertex declaration was created before
        //the disposal of vertex declaration object will remove vertex declaration from cache. see OnVertexDeclarationDisposed.
        return d3dVertexDeclaration;
      }

      //create vertex declaration and wire disposed event
      d3dVertexDeclaration = CreateVertexDeclaration(declaration, _deviceContainer.Device);
      // Subscribing before caching lets the disposal handler find and remove exactly this
      // reference from the cache.
      d3dVertexDeclaration.Disposed += new EventHandler(OnVertexDeclarationDisposed);
      //add to cache
      _vertexDeclarationCache[declaration] = d3dVertexDeclaration;

      return d3dVertexDeclaration;
    }


    /// <summary>
    /// Vertices and indices are placed independently, so a storage can share its vertex buffer with
    /// one set of storages and its index buffer with another. Vertex space is requested in bytes
    /// (vertexCount * stride), index space in indices of singleIndexSize bytes.
    /// </summary>
    public VerticesStorage CreateVerticesStorage(int vertexCount, int indicesCount, int primitiveCount, D3D.PrimitiveType primitiveType, VertexDeclaration vertexDeclaration, int singleIndexSize)
    {
      EnsureDevice();

      if (this.InitialVertexBufferSize > 0 || this.InitialIndexBufferSize > 0)
      {
        int vertexOffset = 0;
        VertexBufferItem vertexBufferItem;
        D3D.VertexBuffer vertexBuffer = GetVertexBuffer(vertexCount * vertexDeclaration.Stride, primitiveType, out vertexOffset, out vertexBufferItem);
        int indexOffset = 0;
        IndexBufferItem indexBufferItem;
        D3D.IndexBuffer indexBuffer = GetIndexBuffer(indicesCount, primitiveType, out indexOffset, out indexBufferItem, singleIndexSize);

        VerticesStorage verticesStrorage = new VerticesStorage(
          vertexBuffer, indexBuffer,
          vertexOffset, vertexDeclaration.Stride, vertexCount, indexOffset, indicesCount, primitiveCount, primitiveType, GetVertexDeclaration(vertexDeclaration),
          false
          );

        // Listening for Disposed lets OnVerticesStorageDisposed return the space; the items are
        // updated only after the storage exists, because Add reads its offsets and counts.
        verticesStrorage.Disposed += new EventHandler<EventArgs>(OnVerticesStorageDisposed);

        vertexBufferItem.Add(verticesStrorage);
        indexBufferItem.Add(verticesStrorage);
        // Dictionary.Add throws on a duplicate key, but each storage here is newly constructed.
        _storageToBufferItem.Add(verticesStrorage, new Tuple<VertexBufferItem, IndexBufferItem>(vertexBufferItem, indexBufferItem));

        return verticesStrorage;
      }
      else
      {
        // Dedicated buffers sized for this request alone, with the index buffer still holding at
        // least InitialIndexBufferSize indices; this storage is neither subscribed nor recorded,
        // so this manager does nothing when it is disposed.
        D3D.VertexBuffer vb = this.CreateVertexBuffer(vertexCount * vertexDeclaration.Stride);
        D3D.IndexBuffer ib = this.CreateIndexBuffer(_deviceContainer.Device, _direct3DContainer.Pool, indicesCount, singleIndexSize);
        return new VerticesStorage(
          vb, ib,
          0, vertexDeclaration.Stride, vertexCount, 0, indicesCount, primitiveCount, primitiveType, GetVertexDeclaration(vertexDeclaration),
          true
          );
      }
    }


    /// <summary>
    /// Vertex-only overload: the index item in the recorded pair is null, which the disposal
    /// handler checks for.
    /// </summary>
    public VerticesStorage CreateVerticesStorage(int vertexCount, int primitiveCount, D3D.PrimitiveType primitiveType, VertexDeclaration vertexDeclaration)
    {
      EnsureDevice();

      if (this.InitialVertexBufferSize > 0)
      {
        int vertexBufferOffset = 0;
        VertexBufferItem bufferItem = null;
        VerticesStorage storage = new VerticesStorage(
          GetVertexBuffer(vertexCount * vertexDeclaration.Stride, primitiveType, out vertexBufferOffset, out bufferItem),
          vertexBufferOffset, vertexDeclaration.Stride, vertexCount, primitiveCount, primitiveType, GetVertexDeclaration(vertexDeclaration),
          false
          );

        storage.Disposed += new EventHandler<EventArgs>(OnVerticesStorageDisposed);
        bufferItem.Add(storage);
        _storageToBufferItem.Add(storage, new Tuple<VertexBufferItem, IndexBufferItem>(bufferItem, null));

        return storage;
      }
      else
      {
        return new VerticesStorage(
          CreateVertexBuffer(vertexCount * vertexDeclaration.Stride),
          0, vertexDeclaration.Stride, vertexCount, primitiveCount, primitiveType, GetVertexDeclaration(vertexDeclaration),
         true
         );
      }
    }

    /// <summary>
    /// Matches a storage against the given shape: a null storage gives false, counts and primitive
    /// type must be equal, and its declaration must be the very reference cached for
    /// vertexDeclaration, so a declaration missing from the cache never matches.
    /// </summary>
    public bool Equals(VerticesStorage verticesStorage, int vertexCount, int numIndices, int primitiveCount, D3D.PrimitiveType primitive, VertexDeclaration vertexDeclaration)
    {
      if (verticesStorage == null)
      {
        return false;
      }

      if (verticesStorage.VertexCount != vertexCount
        || verticesStorage.IndicesCount != numIndices
        || verticesStorage.PrimitiveCount != primitiveCount)
      {
        return false;
      }

      if (verticesStorage.PrimitiveType != primitive)
      {
        return false;
      }

      Reference<D3D.VertexDeclaration> d3dVertexDeclaration;

      //get vertex declaration from cache.
      if (!_vertexDeclarationCache.TryGetValue(vertexDeclaration, out d3dVertexDeclaration))
      {//if it is not there the vertices don´t exist either.
        return false;
      }


      return d3dVertexDeclaration == verticesStorage.VertexDeclaration;
    }

    private D3D.VertexBuffer GetVertexBuffer(int sizeInBytes, D3D.PrimitiveType primitiveType, out int offset, out VertexBufferItem bufferItem)
    {
      //try to find first fitting vertex buffer for these vertices
      foreach (var item in _vertexBufferItems)
      {
        // The test is strictly greater than the request, so a buffer with exactly the requested
        // space left is passed over; the first match in set order wins.
        if (item.PrimitiveType == primitiveType && item.RemainingSpace > sizeInBytes)
        {
          offset = item.OffsetOfNextFreeByte;
          bufferItem = item;
          return item.VertexBuffer;
        }
      }

      //create new vertex buffer
      D3D.VertexBuffer vertexBuffer = CreateVertexBuffer(Math.Max(sizeInBytes, InitialVertexBufferSize));

      // A new buffer holds at least InitialVertexBufferSize bytes; e.g. a 3200-byte request gets a
      // 65535-byte buffer with the storage at offset 0.
      bufferItem = new VertexBufferItem(vertexBuffer, primitiveType);
      _vertexBufferItems.Add(bufferItem);
      offset = 0;

      return vertexBuffer;
    }

    private D3D.VertexBuffer CreateVertexBuffer(int sizeInBytes)
    {
      // Write-only with no fixed-function vertex format, since the layout comes from the vertex
      // declaration; the memory pool is taken from the Direct3D container.
      return new D3D.VertexBuffer(_deviceContainer.Device, sizeInBytes, D3D.Usage.WriteOnly, D3D.VertexFormat.None, _direct3DContainer.Pool);
    }

    private D3D.IndexBuffer GetIndexBuffer(int indicesCount, D3D.PrimitiveType primitiveType, out int offset, out IndexBufferItem bufferItem, int singleIndexSize)
    {
      foreach (var item in _indexBufferItems)
      {
        // The index size must also match, because 16-bit and 32-bit indices cannot share one
        // buffer.
        if (item.PrimitiveType == primitiveType && item.RemainingSpace > indicesCount && item.SingleIndexSize == singleIndexSize)
        {
          offset = item.OffsetOfNextFreeByte;
          bufferItem = item;
          return item.IndexBuffer;
        }
      }

      D3D.IndexBuffer ib = CreateIndexBuffer(_deviceContainer.Device, _direct3DContainer.Pool, indicesCount, singleIndexSize);

      bufferItem = new IndexBufferItem(ib, primitiveType);
      _indexBufferItems.Add(bufferItem);
      offset = 0;

      return ib;
    }

    /// <summary>
    /// Unsubscribes first so a repeated Disposed does nothing more, then removes the mapping; for
    /// each item the storage leaves empty, it disposes that D3D buffer and forgets the item so
    /// later requests allocate afresh.
    /// </summary>
    private void OnVerticesStorageDisposed(object sender, EventArgs e)
    {
      VerticesStorage storage = sender as VerticesStorage;
      storage.Disposed -= OnVerticesStorageDisposed;

      Tuple<VertexBufferItem, IndexBufferItem> bufferItems;
      if (!_storageToBufferItem.TryGetValue(storage, out bufferItems))
      {
        return;
      }
      _storageToBufferItem.Remove(storage);

      if (bufferItems.Item1.Remove(storage) && bufferItems.Item1.IsEmpty)
      {
        //this buffer should no longer be needed
        if (bufferItems.Item1.VertexBuffer != null)
        {
          bufferItems.Item1.VertexBuffer.Dispose();
        }
        _vertexBufferItems.Remove(bufferItems.Item1);
      }
      if (bufferItems.Item2 != null)
      {
        if (bufferItems.Item2.Remove(storage))
        {
          if (bufferItems.Item2.IsEmpty)
          {
            if (bufferItems.Item2.IndexBuffer != null)
            {
              bufferItems.Item2.IndexBuffer.Dispose();
            }
            _indexBufferItems.Remove(bufferItems.Item2);
          }
        }
      }
    }

    

    /// <summary>
    /// Finds the key by value with a linear scan; returning right after Remove ends the
    /// enumeration, which would otherwise throw on the modified dictionary.
    /// </summary>
    private void OnVertexDeclarationDisposed(object sender, EventArgs e)
    {
      var decl = sender as Reference<D3D.VertexDeclaration>;
      decl.Disposed -= OnVertexDeclarationDisposed;

      // Remove from the cache
      foreach (KeyValuePair<VertexDeclaration, Reference<D3D.VertexDeclaration>> kvp in _vertexDeclarationCache)
      {
        if (kvp.Value == decl)
        {
          _vertexDeclarationCache.Remove(kvp.Key);
          return;
        }
      }
    }

    /// <summary>
    /// Builds one D3D element per declaration element, all in stream 0, plus the end marker, hence
    /// ElementCount + 1 slots.
    /// </summary>
    private static Reference<D3D.VertexDeclaration> CreateVertexDeclaration(VertexDeclaration declaration, D3D.Device device)
    {
      D3D.VertexElement[] vertexElements = new D3D.VertexElement[declaration.ElementCount + 1];

      short streamOffset = 0;
      int elementPosition = 0;
      //init dict with 0 for each owned;
      Dictionary<ElementUsage, byte> usageToUsageIndex = new Dictionary<ElementUsage, byte>();

      foreach (IVertexElement element in declaration)
      {
        short elementSize = (short)element.Stride;

        byte usageIndex;
        // Repeated usages get increasing semantic indices: two texture-coordinate elements become
        // usage indices 0 and 1.
        if(!usageToUsageIndex.ContainsKey(element.Usage))
        {
          usageIndex = usageToUsageIndex[element.Usage] = 0;
        }
        else
        {
          usageIndex = ++usageToUsageIndex[element.Usage];
        }

        D3D.VertexElement vertexElement = new D3D.VertexElement(
          0,                          //Stream  - Vertex buffer stream
          streamOffset,               //Offset  - Byte offset from beginning of stream
          Helper.TypeToSharpDXEnum(element.ValueType),  //Type    - Data type
          D3D.DeclarationMethod.Default,               //Method  - Processing method
          Helper.BradazaUsageToSharpDXUsage(element.Usage), //Usage   - Semantics
          usageIndex         //UsageIndex - Semantic index 
          );

        //store element and continue
        vertexElements[elementPosition++] = vertexElement;
        // Elements are packed back to back by their strides; strides of 12, 12 and 8 give offsets
        // 0, 12 and 24.
        streamOffset += elementSize;
      }

      // Direct3D 9 requires VertexDeclarationEnd as the last entry of the element array.
      vertexElements[elementPosition++] = D3D.VertexElement.VertexDeclarationEnd;

      return new Reference<D3D.VertexDeclaration>(new D3D.VertexDeclaration(device, vertexElements), true);
    }

    /// <summary>
    /// Creates the Direct3D object and then the device on demand, so the first buffer or
    /// declaration request can start the device; it throws when the device still cannot be created,
    /// e.g. when DirectX is not available and Initialize returns false.
    /// </summary>
    private void EnsureDevice()
    {
      if (_deviceContainer.Device == null)
      {//create device if no device is initialized
        if (_direct3DContainer.Direct3D == null)
        {
          _direct3DContainer.Initialize();
        }

        _deviceContainer.Initialize(_direct3DContainer);

        if (_deviceContainer.Device == null)
        {
          throw new InvalidOperationException("Can´t create D3D9 vertex declaration without device.");
        }
      }
    }

    private D3D.IndexBuffer CreateIndexBuffer(D3D.Device device, D3D.Pool pool, int indicesCount, int singleIndexSize)
    {
      // The size is counted in indices and is at least InitialIndexBufferSize; the byte size
      // multiplies it by singleIndexSize, and the final flag selects 16-bit indices when that size
      // is 2.
      int indexBufferSize = Math.Max(indicesCount, InitialIndexBufferSize);

    return new D3D.IndexBuffer(device, indexBufferSize * singleIndexSize, D3D.Usage.WriteOnly, pool, singleIndexSize == 2);
    }
  }
}
