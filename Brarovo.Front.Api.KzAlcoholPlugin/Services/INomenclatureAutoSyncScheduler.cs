/*
 * Declares a disposable scheduler with Start, ApplySettings and a Synchronized event.
 */
using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface INomenclatureAutoSyncScheduler : IDisposable
{
    event EventHandler Synchronized;

    void Start();
    void ApplySettings(INomenclatureSyncSettings settings);
}
