/*
 * Declares a disposable timer that starts with an interval and a callback, and can be stopped.
 */
using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface ISyncSchedulerTimer : IDisposable
{
    void Start(TimeSpan interval, Action callback);
    void Stop();
}
