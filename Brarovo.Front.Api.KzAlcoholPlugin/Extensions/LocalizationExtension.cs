using System;
using System.Windows.Markup;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	/// <summary>
	/// Расширение локализации плагина
	/// </summary>
	[MarkupExtensionReturnType(typeof(string))]
	public class LocalizationExtension : MarkupExtension
	{
		/// <summary>
		/// Ключ локализации
		/// </summary>
		[ConstructorArgument("key")]
		public string Key { get; set; }

		/// <summary>
		/// По умолчанию
		/// </summary>
		public LocalizationExtension()
		{
		}

		/// <summary>
		/// С заданным ключом
		/// </summary>
		/// <param name="key"></param>
		public LocalizationExtension(string key)
		{
			Key = key;
		}

		/// <summary>
		/// Значение локализации
		/// </summary>
		/// <param name="serviceProvider"></param>
		/// <returns></returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// An empty or unknown key gives a visible "#ResourceNotFound: Key" marker instead of
			// throwing, so XAML still loads. GetString looks the key up for the current UI
			// culture.
			return string.IsNullOrEmpty(Key)
				? $"#ResourceNotFound: {Key ?? "null"}"
				: PluginResources.ResourceManager.GetString(Key) ?? $"#ResourceNotFound: {Key}";
		}
	}
}
