/*
 * Holds the MeterProvider built for export so it can be disposed as a unit; Dispose tolerates a
 * missing provider.
 */
using System;
using OpenTelemetry.Metrics;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal class TelemetryInfrastructure : IDisposable
    {
        public MeterProvider MeterProvider { get; set; }

        public virtual void Dispose()
        {
            MeterProvider?.Dispose();
        }
    }
}
