namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

/// <summary>
/// Null from either method means another sync was already running.
/// </summary>
internal interface INomenclatureSyncCoordinator
{
    int? TrySynchronize();
    int? TrySynchronizeIfGroupChanged();
}
