namespace Brarovo.Front.Api.KzAlcoholPlugin.Models
{
    /// <summary>
    /// Границы интервала автоматической синхронизации номенклатуры с braratroFront.
    /// </summary>
    internal static class NomenclatureSyncSettings
    {
        /// <summary>
        /// Минимальный интервал между синхронизациями, минуты.
        /// </summary>
        public const int MinIntervalMinutes = 10;

        /// <summary>
        /// Максимальный интервал между синхронизациями, минуты.
        /// </summary>
        public const int MaxIntervalMinutes = 60;

        /// <summary>
        /// Интервал по умолчанию, минуты.
        /// </summary>
        public const int DefaultIntervalMinutes = 60;

        /// <summary>
        /// Проверяет, является ли интервал допустимым.
        /// </summary>
        /// <param name="intervalMinutes">Интервал, минуты.</param>
        /// <returns>True, если интервал в диапазоне 10–60 минут.</returns>
        public static bool IsIntervalValid(int intervalMinutes)
        {
            // Both bounds are inclusive, so 10 and 60 are valid while 9 and 61 are not.
            return intervalMinutes >= MinIntervalMinutes
                && intervalMinutes <= MaxIntervalMinutes;
        }

        /// <summary>
        /// Приводит интервал к допустимому диапазону 10–60 минут.
        /// </summary>
        /// <param name="intervalMinutes">Исходный интервал, минуты.</param>
        /// <returns>Интервал в допустимом диапазоне.</returns>
        public static int ClampIntervalMinutes(int intervalMinutes)
        {
            // This clamps instead of rejecting. For example, 5 becomes 10, 90 becomes 60, and 30
            // stays 30. The default of 60 equals the upper bound.
            if (intervalMinutes < MinIntervalMinutes)
                return MinIntervalMinutes;
            if (intervalMinutes > MaxIntervalMinutes)
                return MaxIntervalMinutes;
            return intervalMinutes;
        }
    }
}
