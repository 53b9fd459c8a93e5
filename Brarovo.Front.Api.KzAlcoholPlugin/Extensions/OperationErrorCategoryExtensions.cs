/*
 * Converts error categories into fixed, lowercase, hyphenated tag strings for telemetry. It also
 * maps registration errors onto those categories.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions;

/// <summary>
/// Стабильные идентификаторы <see cref="OperationErrorCategory"/> для отправки в телеметрию.
/// </summary>
internal static class OperationErrorCategoryExtensions
{
	/// <summary>
	/// Стабильное строковое значение для тега <c>tag_cat</c>.
	/// </summary>
	public static string ToTagValue(this OperationErrorCategory category)
	{
		// A category without a case maps to "none" instead of throwing, so a tag value is always
		// produced.
		switch (category)
		{
			case OperationErrorCategory.MarkingCodeNotSpecified:
				return "marking-code-not-specified";

			case OperationErrorCategory.ProductNotSpecified:
				return "product-not-specified";

			case OperationErrorCategory.MarkingCodeAlreadyUsed:
				return "marking-code-already-used";

			case OperationErrorCategory.FiscalizationFailed:
				return "fiscalization-failed";

			// ToErrorCategory returns Unknown for any registration error outside its three listed
			// cases. Such errors are therefore tagged "unknown", not "none".
			case OperationErrorCategory.Unknown:
				return "unknown";

			default:
				return "none";
		}
	}

	/// <summary>
	/// Категория ошибки для <see cref="OpenedContainerRegistrationError"/>.
	/// </summary>
	public static OperationErrorCategory ToErrorCategory(this OpenedContainerRegistrationError error) => error switch
	{
		OpenedContainerRegistrationError.MarkingCodeNotSpecified => OperationErrorCategory.MarkingCodeNotSpecified,
		OpenedContainerRegistrationError.ProductNotSpecified => OperationErrorCategory.ProductNotSpecified,
		OpenedContainerRegistrationError.MarkingCodeAlreadyUsed => OperationErrorCategory.MarkingCodeAlreadyUsed,
		_ => OperationErrorCategory.Unknown
	};
}
