/*
 * Wraps a one-shot System.Threading.Timer. Start replaces any pending timer with one that fires
 * the callback once after the interval and never repeats, and Stop or Dispose discards it.
 */
using System;
using System.Threading;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    internal sealed class SyncSchedulerTimer : ISyncSchedulerTimer
    {
        private Timer timer;

        public void Start(TimeSpan interval, Action callback)
        {
            Stop();
            timer = new Timer(_ => callback(), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}
