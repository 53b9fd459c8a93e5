/*
 * Choices for which marking codes to include: all of them, those not written off, or those
 * fiscalized.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Models;

internal enum MarkingCodeFilter
{
    All = 0,
    NotWrittenOff = 1,
    Fiscalized = 2
}
