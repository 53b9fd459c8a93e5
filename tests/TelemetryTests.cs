/*
 * Tests metric export to an OTLP collector: a local HttpListener acts as the collector and records
 * every request, and the telemetry settings panel is driven with a keyboard that answers at once.
 * One test expects a single gzip POST to /v1/metrics after a container is registered and the Front
 * is disposed; the other expects a blank URL refused and nothing sent when metrics are off.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class TelemetryTests
{
    /// <summary>An OTLP collector on 127.0.0.1 that keeps what it is sent.</summary>
    private sealed class Collector : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public Collector()
        {
            // Binds port 0 to get a free loopback port, releases it, then listens on it over HTTP.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public string Url { get; }
        public List<(string Method, string Path, string Encoding, string Body)> Requests { get; } = new();

        /// <summary>
        /// Reads each request body, unzips it when Content-Encoding is gzip, records it under a
        /// lock because the test thread reads the list, and answers 200.
        /// </summary>
        private async Task Listen()
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                using var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var text = context.Request.Headers["Content-Encoding"] == "gzip"
                    ? new StreamReader(new GZipStream(new MemoryStream(body.ToArray()), CompressionMode.Decompress), Encoding.UTF8).ReadToEnd()
                    : Encoding.UTF8.GetString(body.ToArray());
                lock (Requests)
                    Requests.Add((context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Content-Encoding"], text));
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    private static TelemetrySettingsViewModel SettingsPanel(Front front, string typed)
    {
        var panel = front.Create<TelemetrySettingsViewModel>();
        // The keyboard request is answered at once with the given text, so an edit command
        // completes without any popup.
        panel.ShowKeyboardRequested = (_, done) => done(typed);
        panel.InitializeCommand.Execute(null);
        return panel;
    }

    [Fact]
    public void FinishedOperationReachesTheCollectorAsGzipMetrics()
    {
        using var collector = new Collector();
        using (var front = new Front())
        {
            SettingsPanel(front, collector.Url).EditCollectorUrlCommand.Execute(null);
            front.Get<IKzAlcoholService>().RegisterOpenedContainer(Guid.NewGuid(), "CODE-1");
        }

        // Checked only after the Front is disposed; the test expects the one request to have been
        // sent by then.
        var request = Assert.Single(collector.Requests);
        Assert.Equal(("POST", "/v1/metrics", "gzip"), (request.Method, request.Path, request.Encoding));
        Assert.Contains("kz-alcohol.container.opened.success", request.Body);
    }

    [Fact]
    public void BlankUrlIsRefusedAndMetricsOffSendNothing()
    {
        using var collector = new Collector();
        using (var front = new Front())
        {
            var panel = SettingsPanel(front, " ");
            panel.EditCollectorUrlCommand.Execute(null);
            Assert.Contains("Warning: " + PluginResources.TelemetryCollectorUrlRequired, front.Host.Messages);
            // The blank URL is not stored.
            Assert.NotEqual(" ", front.Get<IPluginSettingsStore>().Load().TelemetryCollectorUrl);

            panel.CollectorUrl = collector.Url;
            panel.CollectMetrics = false;
            // Metrics off with a valid URL: the registration below must send nothing.
            panel.SaveAndApplyCommand.Execute(null);
            front.Get<IKzAlcoholService>().RegisterOpenedContainer(Guid.NewGuid(), "CODE-1");
        }

        Assert.Empty(collector.Requests);
    }
}
