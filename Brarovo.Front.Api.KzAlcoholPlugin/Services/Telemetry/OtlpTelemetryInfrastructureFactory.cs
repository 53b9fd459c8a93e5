/*
 * Builds the OpenTelemetry metrics pipeline for a meter. When metric collection is on, this is a
 * MeterProvider that listens to the meter by name and exports to the collector over OTLP. With
 * collection off it returns an infrastructure that holds no provider, and whose Dispose does
 * nothing.
 */
using System.Diagnostics.Metrics;
using System.Net.Http;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal sealed class OtlpTelemetryInfrastructureFactory : ITelemetryInfrastructureFactory
    {
        public TelemetryInfrastructure Create(Meter meter, ResourceBuilder resourceBuilder, ITelemetrySettings settings, HttpClient httpClient)
        {
            if (!settings.TelemetryCollectMetrics)
            {
                return new TelemetryInfrastructure();
            }

            MeterProvider meterProvider = Sdk.CreateMeterProviderBuilder()
                .AddMeter(meter.Name)
                .SetResourceBuilder(resourceBuilder)
                .AddOtlpExporter((exporterOptions, readerOptions) =>
                {
                    // The metrics endpoint is derived from the configured collector URL by
                    // TelemetrySettings.GetMetricsEndpoint.
                    exporterOptions.Endpoint = new System.Uri(TelemetrySettings.GetMetricsEndpoint(settings.TelemetryCollectorUrl));
                    exporterOptions.Protocol = OtlpExportProtocol.HttpProtobuf;
                    // Exporter requests go through the HttpClient passed in, rather than through
                    // one the exporter creates itself.
                    exporterOptions.HttpClientFactory = () => httpClient;
                    // Delta temporality makes each export carry only the counts added since the
                    // previous export, not running totals.
                    readerOptions.TemporalityPreference = MetricReaderTemporalityPreference.Delta;
                    // The minutes setting becomes milliseconds through GetExportInterval. For
                    // example, 5 minutes gives 300000.
                    readerOptions.PeriodicExportingMetricReaderOptions.ExportIntervalMilliseconds = (int)TelemetrySettings.GetExportInterval(settings.TelemetryExportIntervalMinutes).TotalMilliseconds;
                })
                .Build();

            return new TelemetryInfrastructure
            {
                MeterProvider = meterProvider
            };
        }
    }
}
