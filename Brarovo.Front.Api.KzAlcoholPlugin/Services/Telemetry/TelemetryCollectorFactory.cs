/*
 * Hands out the collector by resolving ITelemetryCollector from the service provider on each call.
 * GetRequiredService throws when the service is not registered, and whether the instance is shared
 * depends on its registered lifetime.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal sealed class TelemetryCollectorFactory
    {
        private readonly IServiceProvider serviceProvider;

        public TelemetryCollectorFactory(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public ITelemetryCollector Create()
        {
            return serviceProvider.GetRequiredService<ITelemetryCollector>();
        }
    }
}
