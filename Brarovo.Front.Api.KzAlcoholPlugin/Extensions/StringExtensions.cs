using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	/// <summary>
	/// Коллекция методов расширения для <see cref="string"/>
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// Возвращает строку, которая является результатом объединения элементов исходной
		/// иерерархии используя заданный разделитель
		/// </summary>
		public static string Join(this IEnumerable<string> items, string separator)
		{
			// Only the separator is checked here. A null items sequence throws inside string.Join,
			// and null elements are joined as empty strings.
			if (separator == null)
				throw new ArgumentNullException(nameof(separator));

			return string.Join(separator, items);
		}
	}
}
