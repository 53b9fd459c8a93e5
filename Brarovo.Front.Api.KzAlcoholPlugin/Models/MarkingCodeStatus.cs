namespace Brarovo.Front.Api.KzAlcoholPlugin.Models;

/// <summary>
/// Статус кода маркировки открытой емкости. Stored as its number in the OpenedContainers table.
/// </summary>
internal enum MarkingCodeStatus
{
    NotWrittenOff = 0,
    ReservedForFirstReceipt = 1,
    Fiscalized = 2
}
