namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System;

    /// <summary>
    /// Константы фискализации маркированных единиц.
    /// </summary>
    internal static class FiscalizationConfiguration
    {
        /// <summary>
        /// Время жизни резерва маркированной единицы: если фискализация не завершилась за это время,
        /// резерв считается зависшим и снимается.
        /// </summary>
        public static readonly TimeSpan ReservationTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Периодичность фоновой очистки просроченных резервов.
        /// </summary>
        public static readonly TimeSpan StaleReservationCleanupInterval = TimeSpan.FromMinutes(1);
    }
}
