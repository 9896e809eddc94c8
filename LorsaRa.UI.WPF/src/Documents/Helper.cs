/*
 * Lists and locates document serializers for saving, choosing between the WPF SerializerProvider
 * and a fixed XPS fallback. CanUseSerializerProvider checks once whether a SerializerProvider can
 * be constructed and caches the answer, and the other members branch on it.
 * SerializerDocumentTypes turns loadable installed serializers into DocumentType entries, and
 * SerializerFilter joins their filters. GetSerializerDescriptor matches the end of a path against
 * each serializer's extension. GetSerializerWriter builds on that to return a writer plus an
 * object the caller disposes after writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using LorsaRa.Common.Documents;

namespace LorsaRa.UI.WPF.Documents
{
  public static class Helper
  {
    public static string SerializerFilter
    {
      get
      {
        StringBuilder builder = new StringBuilder();

        foreach (var type in SerializerDocumentTypes)
        {
          // A bar is added only after something has been written, so two types give "A|B" with no
          // leading or trailing bar.
          if (builder.Length > 0) // Add a seperator '|'.
            builder.Append("|");

          builder.Append(type.Filter);
        }

        return builder.ToString();
      }
    }

    public static IList<DocumentType> SerializerDocumentTypes
    {
      get
      {
        List<DocumentType> documentTypes = new List<DocumentType>();

        // Before Windows 7 with .Net 4.5 Update, this call raises an exception.
        if (CanUseSerializerProvider)
        {

          SerializerProvider serializerProvider = new SerializerProvider();
          foreach (SerializerDescriptor descriptor in serializerProvider.InstalledSerializers)
          {
            // Serializers that cannot be loaded are left out, so the list offers only usable
            // formats.
            if (!descriptor.IsLoadable)
              continue;

            DocumentType documentType = new DocumentType(descriptor.DisplayName, descriptor.DefaultFileExtension);
            documentTypes.Add(documentType);
          }
        }
        else
        {
          // Before Windows 7 with .Net 4.5 Update, the list of document types contains just the XPS document type.
          DocumentType documentType = new DocumentType("XPS Serializer", ".xps");
          documentTypes.Add(documentType);
        }

        return documentTypes;
      }
    }

    /// <summary>
    /// Returns a null writer, with disposeAfterWriting null, when no serializer fits the path. On
    /// the provider path the caller disposes the stream itself; on the fallback path it disposes
    /// the XpsDocument, the package and the stream.
    /// </summary>
    public static SerializerWriter GetSerializerWriter(string filePath, System.IO.Stream stream, out IDisposable disposeAfterWriting)
    {
      if (filePath == null)
        throw new ArgumentNullException("filePath");

      if (stream == null)
        throw new ArgumentNullException("stream");

      System.Windows.Documents.Serialization.SerializerWriter serializerWriter = null;
      disposeAfterWriting = null;

      if (CanUseSerializerProvider)
      {
        SerializerDescriptor serializerDescriptor = GetSerializerDescriptor(filePath);
        if (serializerDescriptor != null)
        {
          SerializerProvider serializerProvider = new SerializerProvider();
          serializerWriter = serializerProvider.CreateSerializerWriter(serializerDescriptor, stream);
          disposeAfterWriting = stream;
        }
      }
      else
      {
        if (filePath.EndsWith(".xps", StringComparison.OrdinalIgnoreCase))
        {
          // The package is built on the caller's stream, and filePath serves only as the
          // document's URI.
          Package package = Package.Open(stream, FileMode.CreateNew, FileAccess.ReadWrite);
          XpsDocument xpsDocument = new XpsDocument(package, CompressionOption.Normal, filePath);
          serializerWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
          // Disposal follows this order: the document first, then the package, then the stream
          // beneath them.
          disposeAfterWriting = new DisposeList(xpsDocument, package, stream);
        }
      }

      return serializerWriter;
    }
    /// <summary>
    /// Disposes each held object in list order; the list is dropped afterwards, so a second Dispose
    /// does nothing.
    /// </summary>
    private class DisposeList : IDisposable
    {
      public DisposeList(params IDisposable[] list)
        : this((IList<IDisposable>)list)
      {

      }
      public DisposeList(IList<IDisposable> list)
      {
        _list = list;
      }
      public void Dispose()
      {
        if (_list == null)
          return;

        foreach (IDisposable disposable in _list)
        {
          disposable.Dispose();
        }
        _list = null;
      }
      private IList<IDisposable> _list;
    }
    /// <summary>
    /// A ".xps" path counts as supported even without the provider, which matches the fallback in
    /// GetSerializerWriter. For example, "Report.XPS" returns true because the test ignores case.
    /// </summary>
    public static bool SerializerExists(string filePath)
    {
      if (filePath == null)
        throw new ArgumentNullException("filePath");

      if (filePath.EndsWith(".xps", StringComparison.OrdinalIgnoreCase))
      {
        return true;
      }
      else if (GetSerializerDescriptor(filePath) != null)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Returns null when the provider is unusable or no loadable serializer's extension ends the
    /// path.
    /// </summary>
    public static SerializerDescriptor GetSerializerDescriptor(string filePath)
    {
      if (filePath == null)
        throw new ArgumentNullException("filePath");

      SerializerDescriptor serializerDescriptor = null;

      if (CanUseSerializerProvider)
      {
        SerializerProvider serializerProvider = new SerializerProvider();
        foreach (SerializerDescriptor descriptor in serializerProvider.InstalledSerializers)
        {
          if (!descriptor.IsLoadable)
            continue;

          // The comparison ignores case, like the ".xps" test above;
          // the first loadable match wins.
          if (filePath.EndsWith(descriptor.DefaultFileExtension, StringComparison.OrdinalIgnoreCase))
          {
            serializerDescriptor = descriptor;
            break;
          }
        }
      }
      return serializerDescriptor;
    }

    /// <summary>
    /// Deletes any existing file first, so the document starts empty; File.Delete does nothing when
    /// the file is absent.
    /// </summary>
    public static XpsDocument CreateXpsDocument(string filePath, CompressionOption compressionOption)
    {
      File.Delete(filePath);
      return new XpsDocument(filePath, FileAccess.ReadWrite, compressionOption);
    }

    public static XpsDocument OpenXpsDocument(Uri uri, Stream stream, FileAccess fileAccess, CompressionOption compressionOption)
    {
      if (uri == null)
        throw new ArgumentNullException("uri");

      if (stream == null)
        throw new ArgumentNullException("stream");

      return new XpsDocument(Package.Open(stream, FileMode.Open, fileAccess), compressionOption, uri.AbsoluteUri);
    }

    /// <summary>
    /// Constructing a provider is the probe: success caches true, and any exception caches false.
    /// Later reads return the cached value without probing again.
    /// </summary>
    private static bool CanUseSerializerProvider
    {
      get
      {
        if (_canUseSerializerProvider == null)
        {
          try
          {
            SerializerProvider provider = new SerializerProvider();
            _canUseSerializerProvider = true;
          }
          catch (Exception)
          {
            _canUseSerializerProvider = false;
          }
        }
        return _canUseSerializerProvider.Value;
      }
    }

    /// <summary>
    /// Null means the probe has not run yet.
    /// </summary>
    private static bool? _canUseSerializerProvider;
  }
}
