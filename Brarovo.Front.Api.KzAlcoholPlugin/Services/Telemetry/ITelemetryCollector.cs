/*
 * Declares a disposable telemetry collector that is initialized from settings, tracks the plug-in
 * start and starts named operations.
 */
using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

internal interface ITelemetryCollector : IDisposable
{
    void Initialize(ITelemetrySettings settings);
    void TrackPluginStarted();
    ITelemetryOperation StartOperation(string name);
}
