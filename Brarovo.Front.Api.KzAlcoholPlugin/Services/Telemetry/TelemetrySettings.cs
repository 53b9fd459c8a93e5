using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    /// <summary>
    /// Константы настроек телеметрии модуля: конечные точки коллекторов и
    /// границы интервала экспорта.
    /// </summary>
    internal static class TelemetrySettings
    {
        /// <summary>Пространство данных телеметрии модуля.</summary>
        public const string DataStreamNamespace = "kz-alcohol";

        /// <summary>URL коллектора по умолчанию.</summary>
        public const string DefaultCollectorUrl = "https://telemetry.collector.example";

        /// <summary>Сбор метрик включён по умолчанию.</summary>
        public const bool DefaultCollectMetrics = true;

        /// <summary>Интервал экспорта телеметрии по умолчанию, минут.</summary>
        public const int DefaultExportIntervalMinutes = 60;

        /// <summary>Минимальный интервал экспорта телеметрии, минут.</summary>
        public const int MinExportIntervalMinutes = 1;

        /// <summary>Максимальный интервал экспорта телеметрии, минут.</summary>
        public const int MaxExportIntervalMinutes = 24 * 60;

        /// <summary>
        /// Проверяет, попадает ли интервал экспорта в допустимый диапазон.
        /// </summary>
        /// <param name="minutes">Проверяемое значение, минут.</param>
        /// <returns><c>true</c>, если значение в диапазоне.</returns>
        public static bool IsExportIntervalValid(int minutes)
        {
            // Both bounds are inclusive, so 1 and 1440 are valid while 0 and 1441 are not.
            return minutes >= MinExportIntervalMinutes
                && minutes <= MaxExportIntervalMinutes;
        }

        /// <summary>
        /// Приводит интервал экспорта к допустимому диапазону.
        /// </summary>
        /// <param name="minutes">Интервал, минут.</param>
        /// <returns>Интервал в диапазоне <see cref="MinExportIntervalMinutes"/>–
        /// <see cref="MaxExportIntervalMinutes"/>.</returns>
        public static TimeSpan GetExportInterval(int minutes)
        {
            // The value is clamped, not rejected, so an out-of-range stored setting still gives a
            // usable interval. For example, 0 or -5 becomes 1 minute and 5000 becomes 1440 minutes
            // (24 hours).
            return TimeSpan.FromMinutes(
                Math.Max(MinExportIntervalMinutes,
                    Math.Min(MaxExportIntervalMinutes, minutes)));
        }

        /// <summary>
        /// URL конечной точки сбора метрик.
        /// </summary>
        /// <param name="collectorUrl">Базовый URL коллектора.</param>
        /// <returns>URL метрик телеметрии.</returns>
        public static string GetMetricsEndpoint(string collectorUrl)
        {
            return collectorUrl?.TrimEnd('/') + "/v1/metrics";
        }
    }
}
