/*
 * Owns the plugin's meter and counters, and turns settings into a live export pipeline. The
 * constructor creates the meter, named and versioned after the plugin assembly, along with the
 * started, general success and general failed counters. Initialize must run before any values are
 * recorded: until it sets collectMetrics, TrackPluginStarted does nothing and StartOperation
 * returns an empty operation. Initialize can be called again after settings change, and it first
 * disposes the previous infrastructure. Each operation from StartOperation updates both its own
 * per-name counters and the general ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Net.Http;
using System.Net.Http.Headers;
using OpenTelemetry.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal sealed class TelemetryCollector : ITelemetryCollector
    {
        private readonly Meter meter;

        private readonly Counter<long> pluginStartedCounter;
        private readonly Counter<long> generalSuccessCounter;
        private readonly Counter<long> generalFailsCounter;

        /// <summary>
        /// Per-operation counters keyed by full counter name, so each name is created on the meter
        /// only once and later calls reuse the same instrument.
        /// </summary>
        private readonly Dictionary<string, Counter<long>> additionalCounters = new Dictionary<string, Counter<long>>();
        private readonly HttpClient httpClient;
        private readonly IPluginContextAdapter pluginContext;
        private readonly ITelemetryInfrastructureFactory infraFactory;
        private readonly ILog logger;
        private bool collectMetrics;
        /// <summary>
        /// Null while collection is off or before Initialize; otherwise it holds whatever the
        /// factory built for the current settings.
        /// </summary>
        private TelemetryInfrastructure infrastructure;

        public TelemetryCollector(
            HttpClient httpClient,
            IPluginContextAdapter pluginContext,
            ITelemetryInfrastructureFactory infraFactory,
            ILog logger)
        {
            this.httpClient = httpClient;
            this.pluginContext = pluginContext;
            this.infraFactory = infraFactory;
            this.logger = logger;
            this.meter = new Meter(this.pluginContext.GetAssemblyName(), this.pluginContext.GetAssemblyVersion().ToString());

            this.pluginStartedCounter = meter.CreateCounter<long>("kz-alcohol.plugin.started", null, "Plugin started events");
            this.generalSuccessCounter = meter.CreateCounter<long>("kz-alcohol.plugin.operations.success", null, "Successful operations");
            this.generalFailsCounter = meter.CreateCounter<long>("kz-alcohol.plugin.operations.failed", null, "Failed operations");
        }

        public void Dispose()
        {
            // The export pipeline is disposed before the meter it listens to.
            this.infrastructure?.Dispose();
            this.meter.Dispose();
        }

        public void Initialize(ITelemetrySettings settings)
        {
            // Disposed before the new settings are read, so turning collection off also stops the
            // previous exporter.
            infrastructure?.Dispose();

            collectMetrics = settings.TelemetryCollectMetrics;

            if (!collectMetrics)
            {
                infrastructure = null;
                return;
            }

            // These attributes attach host and plugin identity to every exported metric. A missing
            // CRM id is sent as 0, and the department and terminal ids are sent as strings.
            ResourceBuilder resourceBuilder = ResourceBuilder.CreateDefault()
                .AddService(pluginContext.GetAssemblyName(), serviceVersion: pluginContext.GetAssemblyVersion().ToString())
                .AddAttributes(new Dictionary<string, object>()
                {
                    { "data_stream.namespace", TelemetrySettings.DataStreamNamespace },
                    { "iiko.front.version", pluginContext.GetApplicationVersion() },
                    { "plugin.version", pluginContext.GetAssemblyVersion().ToString() },
                    { "crm.id", pluginContext.GetCrmId() ?? 0 },
                    { "department.id", pluginContext.GetDepartmentId().ToString() },
                    { "terminal.id", pluginContext.GetTerminalId().ToString() },
                });

            infrastructure = infraFactory.Create(meter, resourceBuilder, settings, httpClient);
        }

        public void TrackPluginStarted()
        {
            if (!collectMetrics)
            {
                return;
            }

            this.pluginStartedCounter.Add(1);
        }

        public ITelemetryOperation StartOperation(string name)
        {
            if (!collectMetrics)
            {
                // An empty composite, so callers can set a status and dispose it without checking
                // whether metrics are on.
                return new ComplexTelemetryOperation(logger);
            }

            // For example, operation name "SaleCheck" gives "kz-alcohol.salecheck.success" and
            // "kz-alcohol.salecheck.failed". Names that differ only by case share counters because
            // they are lowercased.
            Counter<long> successCounter = GetOrCreateCounter(GenerateSuccessOperationCounterName(name));
            Counter<long> failedCounter = GetOrCreateCounter(GenerateFailedOperationCounterName(name));

            return new ComplexTelemetryOperation(
                logger,
                new MetricsOperation(successCounter, failedCounter),
                new MetricsOperation(generalSuccessCounter, generalFailsCounter)
            );
        }

        private static string GenerateSuccessOperationCounterName(string operationName)
        {
            return $"kz-alcohol.{operationName.ToLowerInvariant()}.success";
        }

        private static string GenerateFailedOperationCounterName(string operationName)
        {
            return $"kz-alcohol.{operationName.ToLowerInvariant()}.failed";
        }

        private Counter<long> GetOrCreateCounter(string counterName)
        {
            if (!additionalCounters.TryGetValue(counterName, out Counter<long> counter))
            {
                counter = meter.CreateCounter<long>(counterName);
                additionalCounters.Add(counterName, counter);
            }
            return counter;
        }
    }
}
