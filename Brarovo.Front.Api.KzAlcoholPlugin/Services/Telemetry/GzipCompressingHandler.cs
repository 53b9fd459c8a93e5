/*
 * Message handler that gzip-compresses every request body before passing the request to the inner
 * handler. The original content is wrapped rather than buffered, so compression happens while the
 * body is written to the transport stream. The wrapper owns the original content and disposes it
 * along with itself.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal sealed class GzipCompressingHandler : DelegatingHandler
    {
        public GzipCompressingHandler(HttpMessageHandler innerHandler)
            : base(innerHandler)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content != null)
            {
                var contentType = request.Content.Headers.ContentType;

                // A new HttpContent starts with empty headers, so the content type is carried over
                // explicitly. Other original content headers, such as Content-Length, are not
                // copied; they would describe the uncompressed body.
                request.Content = new GzipContent(request.Content, contentType);
            }

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        private sealed class GzipContent : HttpContent
        {
            private readonly HttpContent originalContent;

            public GzipContent(HttpContent originalContent, System.Net.Http.Headers.MediaTypeHeaderValue contentType)
            {
                this.originalContent = originalContent;

                Headers.ContentType = contentType;
                Headers.ContentEncoding.Add("gzip");
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // leaveOpen keeps the transport stream usable after compression. Disposing the
                // GZipStream at the end of the using block writes the gzip trailer.
                using (GZipStream gzip = new GZipStream(stream, CompressionLevel.Fastest, leaveOpen: true))
                {
                    await originalContent.CopyToAsync(gzip).ConfigureAwait(false);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // The compressed size is unknown until the body has been written, so HttpClient
                // sends the request without a Content-Length header.
                length = -1;
                return false;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    originalContent.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
