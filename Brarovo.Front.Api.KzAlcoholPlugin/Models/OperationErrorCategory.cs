namespace Brarovo.Front.Api.KzAlcoholPlugin.Models;

/// <summary>
/// Категория ошибки операции для телеметрии.
/// </summary>
internal enum OperationErrorCategory
{
    None,
    MarkingCodeNotSpecified,
    ProductNotSpecified,
    MarkingCodeAlreadyUsed,
    FiscalizationFailed,
    Unknown
}
