/*
 * Asynchronous HTTP operations, each with an overload that takes a cancellation token, disposed
 * asynchronously. MeasurementProtocol posts events through SendAsync and treats a null response as
 * a failure.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Data.Http;

public interface IHttpWebService : IAsyncDisposable
{
    Task DownloadFileAsync(string uri, string target);
    Task DownloadFileAsync(string uri, string target, CancellationToken cancellationToken);
    Task<Stream> GetStreamAsync(string uri);
    Task<Stream> GetStreamAsync(string uri, CancellationToken cancellationToken);
    Task<string> GetStringAsync(string uri);
    Task<string> GetStringAsync(string uri, CancellationToken cancellationToken);
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request);
    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
}
