using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	/// <summary>
	/// Отображаемый текст для <see cref="MarkingCodeStatus"/>
	/// </summary>
	internal static class MarkingCodeStatusExtensions
	{
		/// <summary>
		/// Отображаемый текст для статуса КМ
		/// </summary>
		/// <param name="status">Статус КМ</param>
		/// <returns>Отображаемый текст для указанного статуса КМ</returns>
		public static string ToDisplayText(this MarkingCodeStatus status)
		{
			switch (status)
			{
				case MarkingCodeStatus.Fiscalized:
					return PluginResources.MarkingCodeFiscalized;

				// Every status other than Fiscalized shows as not written off, including values
				// added to the enum later.
				default:
					return PluginResources.MarkingCodeNotWrittenOff;
			}
		}
	}
}
