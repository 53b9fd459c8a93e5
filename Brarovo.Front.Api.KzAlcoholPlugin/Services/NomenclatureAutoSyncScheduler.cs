/*
 * Runs nomenclature synchronization on a repeating schedule taken from plugin settings. Start
 * loads the stored settings and hands them to ApplySettings. ApplySettings stops the current timer
 * and rearms it only when auto sync is enabled. The timer fires once per arming: OnTimerElapsed
 * asks the coordinator to sync and then rearms the timer itself, so each interval is counted from
 * the end of the previous run. The changingSettings lock guards isEnabled and interval together
 * with the timer starts and stops made by ApplySettings, Dispose and the rearm step.
 */
using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class NomenclatureAutoSyncScheduler : INomenclatureAutoSyncScheduler
    {
        private readonly INomenclatureSyncCoordinator syncCoordinator;
        private readonly IPluginSettingsStore settingsStore;
        private readonly ISyncSchedulerTimer timer;
        private readonly ILog logger;
        /// <summary>
        /// Lock shared by ApplySettings, Dispose and the rearm step in OnTimerElapsed, so a
        /// settings change and a finishing sync cannot both arm the timer at once.
        /// </summary>
        private readonly object changingSettings;
        private bool isEnabled;
        private TimeSpan interval;

        public NomenclatureAutoSyncScheduler(INomenclatureSyncCoordinator syncCoordinator, IPluginSettingsStore settingsStore, ISyncSchedulerTimer timer, ILog logger)
        {
            this.syncCoordinator = syncCoordinator;
            this.settingsStore = settingsStore;
            this.timer = timer;
            this.logger = logger;
            this.changingSettings = new object();
        }

        /// <summary>
        /// Raised on the timer's callback thread after each sync that actually ran, including one
        /// that reported zero items; skipped runs and failed runs do not raise it.
        /// </summary>
        public event EventHandler Synchronized;

        public void Start()
        {
            ApplySettings(settingsStore.Load());
        }

        public void ApplySettings(INomenclatureSyncSettings settings)
        {
            lock (changingSettings)
            {
                isEnabled = settings.AutoSyncEnabled;
                interval = TimeSpan.FromMinutes(NomenclatureSyncSettings.ClampIntervalMinutes(settings.AutoSyncIntervalMinutes));

                // The timer is always stopped first, so applying new settings restarts the
                // countdown even when the interval is unchanged.
                StopTimer();

                if (isEnabled)
                {
                    StartTimer();
                }
            }
        }

        public void Dispose()
        {
            lock (changingSettings)
            {
                // Clearing the flag under the lock keeps a callback that is still running from
                // rearming the timer once Dispose has stopped it.
                isEnabled = false;
                StopTimer();
            }
            timer.Dispose();
        }

        private void StartTimer()
        {
            logger.Info($"Auto nomenclature sync timer started with interval: {interval}.");
            timer.Start(interval, () => this.OnTimerElapsed());
        }

        private void StopTimer()
        {
            timer.Stop();
        }

        private void OnTimerElapsed()
        {
            try
            {
                logger.Info("Auto nomenclature sync started.");

                // Returns null when another sync holds the coordinator, for example a manual one
                // started while this timer fired.
                int? syncedCount = syncCoordinator.TrySynchronize();

                if (syncedCount == null)
                {
                    logger.Warn("Auto nomenclature sync skipped: another sync is already running.");
                }
                else
                {
                    logger.Info($"Auto nomenclature sync completed. Total items: {syncedCount.Value}.");
                    Synchronized?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed here so that the finally block still decides
                // whether to rearm, keeping the schedule alive after a failed run.
                logger.Error("Auto nomenclature sync failed.", ex);
            }
            finally
            {
                lock (changingSettings)
                {
                    // Read under the same lock as ApplySettings and Dispose, so a sync that
                    // finishes after auto sync was turned off, or after disposal, does not start
                    // the timer again.
                    if (isEnabled)
                    {
                        StartTimer();
                    }
                }
            }
        }
    }
}
