/*
 * Declares a disposable contract that takes actions through Debounce and has a Cancel call.
 */
using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface IDebouncer : IDisposable
{
    void Debounce(Action action);
    void Cancel();
}
