/*
 * Releases marking code reservations that have been held longer than
 * FiscalizationConfiguration.ReservationTimeout. Start creates a thread-pool timer that runs the
 * cleanup at once and then every StaleReservationCleanupInterval. CleanupStaleReservations can
 * also be called directly, and Dispose stops the timer.
 */
using System;
using System.Threading;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class StaleReservationCleaner : IDisposable
    {
        private readonly IKzAlcoholPluginStorage storage;
        private readonly ILog logger;
        private Timer timer;

        public StaleReservationCleaner(IKzAlcoholPluginStorage storage, ILog logger)
        {
            this.storage = storage;
            this.logger = logger;
        }

        public void Start()
        {
            this.timer = new Timer(
                _ => this.CleanupStaleReservations(),
                null,
                TimeSpan.Zero,
                FiscalizationConfiguration.StaleReservationCleanupInterval);
        }

        public void CleanupStaleReservations()
        {
            // Every exception is caught and logged because this runs on a timer thread, where an
            // unhandled exception would end the process.
            try
            {
                // While storage is unavailable the run is skipped silently, and the next tick
                // tries again.
                if (!storage.IsStorageAvailable)
                {
                    return;
                }

                // For example, with a 30-minute timeout, a run at 12:00 passes a cutoff of 11:30
                // local time to storage.
                DateTime cutoff = DateTime.Now - FiscalizationConfiguration.ReservationTimeout;
                int releasedCodes = storage.ReleaseStaleReservations(cutoff);
                if (releasedCodes > 0)
                {
                    logger.Info($"Released {releasedCodes} stale marking code reservation(s).");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to release stale marking code reservations: " + ex.Message);
            }
        }

        public void Dispose()
        {
            this.timer?.Dispose();
            this.timer = null;
        }
    }
}
