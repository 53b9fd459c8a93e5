/*
 * Delays an action on the WPF dispatcher and restarts the delay whenever a new action arrives, so
 * only the last action of a burst runs. Debounce, Cancel, Dispose and the tick handler all share
 * pendingAction and the one timer.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System;
    using System.Windows.Threading;

    /// <summary>
    /// Отложенный вызов действия через <see cref="DispatcherTimer"/> с отменой ожидающего вызова при повторном вызове Debounce.
    /// </summary>
    internal sealed class DispatcherTimerDebouncer : IDebouncer, IDisposable
    {
        private readonly DispatcherTimer timer;

        private Action pendingAction;

        public DispatcherTimerDebouncer(TimeSpan delay)
        {
            this.timer = new DispatcherTimer { Interval = delay };
            this.timer.Tick += this.OnTick;
        }

        public void Debounce(Action action)
        {
            this.pendingAction = action;
            // Stopping before starting resets the countdown. With a 500 ms delay, Debounce(A)
            // followed by Debounce(B) 200 ms later runs only B, 500 ms after the second call.
            this.timer.Stop();
            this.timer.Start();
        }

        public void Cancel()
        {
            this.timer.Stop();
            this.pendingAction = null;
        }

        public void Dispose()
        {
            this.timer.Stop();
            this.timer.Tick -= this.OnTick;
            this.pendingAction = null;
        }

        private void OnTick(object sender, EventArgs e)
        {
            this.timer.Stop();
            var action = this.pendingAction;
            // Cleared before invoking, so the action itself may call Debounce again.
            this.pendingAction = null;

            if (action != null)
            {
                action();
            }
        }
    }
}
