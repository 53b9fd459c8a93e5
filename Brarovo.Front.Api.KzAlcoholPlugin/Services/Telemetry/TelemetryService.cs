using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    /// <summary>
    /// Фасад телеметрии модуля: делегирует в <see cref="ITelemetryCollector"/>
    /// и не выбрасывает ошибок наружу — телеметрия не должна
    /// прерывать работу модуля.
    /// </summary>
    internal sealed class TelemetryService : ITelemetryService, IDisposable
    {
        /// <summary>
        /// Создаёт коллектор телеметрии.
        /// </summary>
        private readonly TelemetryCollectorFactory collectorFactory;

        /// <summary>
        /// Провайдер журналирования модуля.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Текущий коллектор; создаётся фабрикой при инициализации.
        /// </summary>
        private ITelemetryCollector? collector;

        /// <summary>
        /// Создаёт экземпляр <see cref="TelemetryService"/>.
        /// </summary>
        /// <param name="collectorFactory">Фабрика коллекторов.</param>
        /// <param name="logger">Провайдер журналирования модуля.</param>
        public TelemetryService(TelemetryCollectorFactory collectorFactory, ILog logger)
        {
            this.collectorFactory = collectorFactory;
            this.logger = logger;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The collector is null if Initialize was never called or the factory threw, so there
            // is nothing to dispose in those cases.
            this.collector?.Dispose();
        }

        /// <inheritdoc/>
        public void Initialize(ITelemetrySettings settings)
        {
            try
            {
                // The previous collector is disposed before it is replaced, so calling Initialize
                // again with new settings does not leave the old one undisposed.
                this.collector?.Dispose();
                this.collector = this.collectorFactory.Create();
                this.collector.Initialize(settings);
                this.logger.Info("Telemetry: initialized successfully.");
            }
            catch (Exception ex)
            {
                // The full exception is logged and not rethrown, so a telemetry setup failure
                // never stops the module from starting.
                this.logger.WarnFormat("Telemetry: failed to initialize OpenTelemetry: {0}", ex);
            }
        }

        /// <inheritdoc/>
        public void TrackPluginStarted()
        {
            try
            {
                // If Initialize was not called first or failed in Create, the collector is null
                // here, and the resulting exception is caught and logged below.
                this.collector!.TrackPluginStarted();
                this.logger.Info("Telemetry was written for TrackPluginStarted");
            }
            catch (Exception ex)
            {
                this.logger.WarnFormat("Telemetry error (plugin.started): {0}", ex.Message);
            }
        }

        public ITelemetryOperation StartOperation(string name)
        {
            try
            {
                var operation = this.collector!.StartOperation(name);
                this.logger.Info($"Telemetry operation started");
                return operation;
            }
            catch (Exception ex)
            {
                this.logger.WarnFormat("Telemetry error (operation.started): {0}", ex.Message);
                // On any failure the caller still gets an operation object instead of an
                // exception, so call sites need no error handling.
                return new ComplexTelemetryOperation(this.logger);
            }
        }
    }
}
