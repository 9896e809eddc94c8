/*
 * Static helpers for files, web resources, gzip files and packages. Web access goes through
 * WebRequest. Reads use the response stream of a request, while writes open a POST request body
 * wrapped in RequestStream, whose disposal sends the request, so a writer obtained from a Uri must
 * be disposed for its data to be sent. The gzip helpers report failure by logging the exception
 * and returning false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Net;
using System.Text;
using LorsaRa.Common.Text;

namespace LorsaRa.Common.IO
{
    public static class Helper
    {
        /// <summary>
        /// Each character that the platform reports as invalid in a file name is replaced by
        /// newChar through the char-array Replace extension.
        /// </summary>
        public static string ReplaceInvalidFileNameChars(this string fileName, char newChar)
        {            
            return fileName.Replace(newChar, Path.GetInvalidFileNameChars());
        }

        /// <summary>
        /// Uses the invalid path character set, which does not include directory separators, so
        /// those stay in place.
        /// </summary>
        public static string ReplaceInvalidPathChars(this string path, char newChar)
        {
            return path.Replace(newChar, Path.GetInvalidPathChars());
        }

        /// <summary>
        /// Each path from Directory.GetFiles is tested again against searchPattern with the
        /// wildcard text matcher before it is yielded. Nothing is read from disk until enumeration
        /// starts.
        /// </summary>
        public static IEnumerable<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            foreach (var fn in Directory.GetFiles(path, searchPattern, searchOption))
            {
                if (fn.Contains(searchPattern, FindTextTypes.Wildcards, false, true))
                    yield return fn;
            }
        }        

        /// <summary>
        /// Only FileAccess.Read issues a plain request and returns the response stream. Write and
        /// ReadWrite both open a POST request body, and that request completes only when the
        /// returned stream is disposed.
        /// </summary>
        public static Stream GetWebStream(this Uri uri, FileAccess accessMode)
        {
            if (accessMode == FileAccess.Read)
                return uri.GetWebStream(false);
            WebRequest request = WebRequest.Create(uri);
            request.Method = "POST";
            return new RequestStream(request, request.GetRequestStream());
        }

        // Wraps a request body; closing it also requests the response, which completes the POST.
        private sealed class RequestStream : Stream
        {
            private readonly WebRequest request;
            private readonly Stream inner;
            /// <summary>
            /// Guards Dispose so that a second disposal does not request the response again.
            /// </summary>
            private bool closed;

            public RequestStream(WebRequest request, Stream inner)
            {
                this.request = request;
                this.inner = inner;
            }

            public override bool CanRead { get { return inner.CanRead; } }
            public override bool CanSeek { get { return inner.CanSeek; } }
            public override bool CanWrite { get { return inner.CanWrite; } }
            public override long Length { get { return inner.Length; } }
            public override long Position
            {
                get { return inner.Position; }
                set { inner.Position = value; }
            }
            public override void Flush() { inner.Flush(); }
            public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
            public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
            public override void SetLength(long value) { inner.SetLength(value); }
            public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }

            protected override void Dispose(bool disposing)
            {
                if (disposing && !closed)
                {
                    closed = true;
                    // The body stream is closed first so the request content is complete before
                    // GetResponse sends it; the response is then disposed without its body being
                    // read.
                    inner.Dispose();
                    request.GetResponse().Dispose();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// When nullIfFromCache is true and the response came from the cache, null is returned
        /// instead of the cached content; otherwise the caller must dispose the returned stream.
        /// </summary>
        public static Stream GetWebStream(this Uri uri, bool nullIfFromCache)
        {
            Stream stream;
            var response = WebRequest.Create(uri).GetResponse();
            if (response.IsFromCache && nullIfFromCache)
                stream = null;
            else
                stream = response.GetResponseStream();
            return stream;
        }

        /// <summary>
        /// Any failure to get a response, such as an error status or an unreachable host, gives
        /// false. An unknown length, reported as -1, also gives false.
        /// </summary>
        public static bool WebStreamExists(this Uri uri)
        {
            try
            {
                using (var response = WebRequest.Create(uri).GetResponse())
                {
                    return response.ContentLength >= 0;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Copies from the source's current position to its end in 4096-byte chunks and stops when
        /// Read returns 0; neither stream is repositioned or closed.
        /// </summary>
        public static void CopyTo(this Stream source, Stream target)
        {
            byte[] buffer = new byte[4096];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buffer, 0, 4096)) > 0)
            {
                target.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// File.Create overwrites an existing file. The target is closed when copying ends, and the
        /// source is left open.
        /// </summary>
        public static void CopyTo(this Stream source, string filePath)
        {
            using (Stream target = File.Create(filePath))
            {
                source.CopyTo(target);
            }
        }

        public static void CopyFrom(this Stream target, string filePath)
        {
            using (var source = File.OpenRead(filePath))
            {
                source.CopyTo(target);
            }
        }

        /// <summary>
        /// detectEncoding sees the stream before the reader does. Byte-order-mark detection is
        /// turned off, so the callback's choice is final; a null callback is rejected.
        /// </summary>
        public static StreamReader GetReader(this Stream stream, Func<Stream, Encoding> detectEncoding)
        {
            ValidationHelper.ValidateNonNullArgument(detectEncoding, nameof(detectEncoding));
            return new StreamReader(stream, detectEncoding(stream), false);
        }

        public static StreamReader GetReader(this Stream stream, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            return new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks);
        }

        public static StreamReader GetReader(this Uri uri, Func<Stream, Encoding> detectEncoding)
        {
            return uri.GetWebStream(false).GetReader(detectEncoding);
        }

        public static StreamReader GetReader(this Uri uri, Encoding encoding, bool detectEncodingFromByteOrderMarks)
        {
            return uri.GetWebStream(false).GetReader(encoding, detectEncodingFromByteOrderMarks);
        }

        public static StreamWriter GetWriter(this Stream stream, Encoding encoding)
        {
            return new StreamWriter(stream, encoding);
        }

        /// <summary>
        /// Written text becomes a POST body; disposing the writer disposes the RequestStream and so
        /// sends the request.
        /// </summary>
        public static StreamWriter GetWriter(this Uri uri, Encoding encoding)
        {
            return uri.GetWebStream(FileAccess.Write).GetWriter(encoding);
        }

        /// <summary>
        /// The nested usings dispose the GZipStream before the target file, so the gzip trailer is
        /// written into the file before it closes. Any exception is logged and turned into false,
        /// which can leave a partly written compressedFileName.
        /// </summary>
        public static bool CompressFile(string fileName, string compressedFileName)
        {
            try
            {
                using (var sourceFile = File.OpenRead(fileName))
                {
                    using (var target = File.Create(compressedFileName))
                    {
                        using (var compress = new GZipStream(target, CompressionMode.Compress))
                        {
                            sourceFile.CopyTo(compress);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Works like CompressFile in reverse: the source file is read through a decompressing
        /// GZipStream and written out, and failures are logged and return false.
        /// </summary>
        public static bool DecompressFile(string fileName, string decompressedFileName)
        {
            try
            {
                using (var sourceFile = File.OpenRead(fileName))
                {
                    using (var target = File.Create(decompressedFileName))
                    {
                        using (var compress = new GZipStream(sourceFile, CompressionMode.Decompress))
                        {
                            compress.CopyTo(target);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.Instance.AddException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// partPath must be a relative URI, because PackUriHelper.CreatePartUri rejects absolute
        /// ones. Creating a part whose URI already exists throws. Data is copied from
        /// partDataStream's current position.
        /// </summary>
        public static void AddPart(this Package package, string partPath, string partType, Stream partDataStream, CompressionOption compression)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(partPath, UriKind.RelativeOrAbsolute));

            // Create the Part to hold your data.
            PackagePart part = package.CreatePart(uri, partType, compression);
            partDataStream.CopyTo(part.GetStream());
        }

        // Adds a part to the streaming package, using a file a the data source.
        public static void AddPart(this Package package, string partPath, string partType, string partDataFilePath, CompressionOption compression)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(partPath, UriKind.RelativeOrAbsolute));

            // Create the Part to hold your data.
            PackagePart part = package.CreatePart(uri, partType, compression);
            // If copying from the file fails, the new part is deleted so the package keeps no
            // partly filled part, and the exception is not rethrown.
            try
            {
                part.GetStream().CopyFrom(partDataFilePath);
            }
            catch 
            {
                package.DeletePart(part.Uri);
            }
        }

        /// <summary>
        /// Package.GetPart throws when no part has that URI, so PartExists can be checked first;
        /// the caller must dispose the returned stream.
        /// </summary>
        public static Stream GetPart(this Package package, string partPath)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(partPath, UriKind.RelativeOrAbsolute));
            // Retrieve the Part containing your data.
            PackagePart part = package.GetPart(uri);

            return part.GetStream();
        }

        // Saves the specified package part to a file.
        public static void GetPart(this Package package, string partPath, string partDataFilePath)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(partPath, UriKind.RelativeOrAbsolute));
            // Retrieve the Part containing your data.
            PackagePart part = package.GetPart(uri);
            part.GetStream().CopyTo(partDataFilePath);
        }

        public static bool PartExists(this Package package, string partPath)
        {
            Uri uri = PackUriHelper.CreatePartUri(new Uri(partPath, UriKind.RelativeOrAbsolute));
            return package.PartExists(uri);
        }        
    }
}
