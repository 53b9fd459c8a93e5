/*
 * Maps OpenedContainerRegistrationError values to localized PluginResources messages for the error
 * window.
 */
using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	/// <summary>
	/// Текстовые представления <see cref="OpenedContainerRegistrationError"/>
	/// </summary>
	internal static class OpenedContainerRegistrationErrorExtensions
	{
		/// <summary>
		/// Текстовое представление ошибки для отображения в окне ошибки
		/// </summary>
		public static string ToUserMessage(this OpenedContainerRegistrationError error)
		{
			switch (error)
			{
				// This case reuses the general MarkingCodeAlreadyRegistered text rather than an
				// error-specific resource.
				case OpenedContainerRegistrationError.MarkingCodeAlreadyUsed:
					return PluginResources.MarkingCodeAlreadyRegistered;

				case OpenedContainerRegistrationError.MarkingCodeNotSpecified:
					return PluginResources.OpenedContainerRegistrationError_MarkingCodeNotSpecified;

				case OpenedContainerRegistrationError.ProductNotSpecified:
					return PluginResources.OpenedContainerRegistrationError_ProductNotSpecified;

				// A value without a case here throws ArgumentOutOfRangeException carrying that
				// value, so every error needs a message in this switch.
				default:
					throw new ArgumentOutOfRangeException(nameof(error), error, $"Unknown error \"{error}\"");
			}
		}
	}
}
