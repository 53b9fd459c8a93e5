using System.Collections.Generic;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Models
{
    /// <summary>
    /// Настройки модуля.
    /// </summary>
    internal sealed class PluginSettings : INomenclatureSyncSettings, ITelemetrySettings
    {
        /// <summary>
        /// Признак включения автоматической синхронизации номенклатуры с braratroFront.
        /// </summary>
        public bool AutoSyncEnabled { get; set; }

        /// <summary>
        /// Коды ТН ВЭД, по которым определяется алкогольная продукция для Честного знака.
        /// </summary>
        public List<string> TnVedCodes { get; set; } = new List<string> { "2203 00 090 0" };

        /// <summary>
        /// Интервал между синхронизациями номенклатуры, минуты.
        /// </summary>
        public int AutoSyncIntervalMinutes { get; set; } = NomenclatureSyncSettings.DefaultIntervalMinutes;

        /// <summary>
        /// URL коллектора телеметрии.
        /// </summary>
        public string TelemetryCollectorUrl { get; set; } = TelemetrySettings.DefaultCollectorUrl;

        /// <summary>
        /// Сбор метрик телеметрии включён.
        /// </summary>
        public bool TelemetryCollectMetrics { get; set; } = TelemetrySettings.DefaultCollectMetrics;

        /// <summary>
        /// Интервал экспорта телеметрии, минуты.
        /// </summary>
        public int TelemetryExportIntervalMinutes { get; set; } = TelemetrySettings.DefaultExportIntervalMinutes;
    }
}
