/*
 * Declares the same three calls as ITelemetryCollector, but without IDisposable.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

internal interface ITelemetryService
{
    void Initialize(ITelemetrySettings settings);
    void TrackPluginStarted();
    ITelemetryOperation StartOperation(string name);
}
