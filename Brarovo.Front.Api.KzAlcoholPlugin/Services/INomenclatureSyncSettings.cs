/*
 * Exposes two sync settings: whether auto-sync is on, and its interval in minutes.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface INomenclatureSyncSettings
{
    bool AutoSyncEnabled { get; }
    int AutoSyncIntervalMinutes { get; }
}
