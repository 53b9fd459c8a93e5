namespace Brarovo.Front.Api.KzAlcoholPlugin.Models;

/// <summary>
/// Причина отказа в регистрации открытой емкости.
/// </summary>
internal enum OpenedContainerRegistrationError
{
    None,
    MarkingCodeNotSpecified,
    ProductNotSpecified,
    MarkingCodeAlreadyUsed
}
