/*
 * Declares building a TelemetryInfrastructure from a System.Diagnostics.Metrics Meter, an
 * OpenTelemetry ResourceBuilder, the telemetry settings and an HttpClient.
 */
using System.Diagnostics.Metrics;
using System.Net.Http;
using OpenTelemetry.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

internal interface ITelemetryInfrastructureFactory
{
    TelemetryInfrastructure Create(Meter meter, ResourceBuilder resourceBuilder, ITelemetrySettings settings, HttpClient httpClient);
}
