/*
 * Exposes the collector URL, whether metrics are collected, and the export interval in minutes.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

internal interface ITelemetrySettings
{
    string TelemetryCollectorUrl { get; }
    bool TelemetryCollectMetrics { get; }
    int TelemetryExportIntervalMinutes { get; }
}
