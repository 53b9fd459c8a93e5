using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	/// <summary>
	/// Коллекция методов расширения для <see cref="IEnumerable{T}"/>
	/// </summary>
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Разделить последовательность на страницы не больше заданного размера
		/// </summary>
		/// <param name="sequence">Последовательность</param>
		/// <param name="itemsOnPage">Максимально допустимое количество элементов на странице</param>
		/// <returns>Страницы, полученные из исходно последовательности</returns>
		public static IEnumerable<IEnumerable<T>> Paginate<T>(this IEnumerable<T> sequence, int itemsOnPage)
		{
			// Both checks run at call time, not on first enumeration, because the method returns a
			// LINQ query instead of using yield.
			if (sequence == null)
				throw new ArgumentNullException(nameof(sequence));

			if (itemsOnPage <= 0)
				throw new ArgumentOutOfRangeException(nameof(itemsOnPage));

			// Page number is index divided by page size: with 3 per page, items 0-2 go to page 0
			// and 3-5 to page 1. The last page may be shorter, and an empty sequence gives no
			// pages.
			return sequence.Select((p, i) => new
			                                 {
			                                 	Item = p,
			                                 	Page = i / itemsOnPage
			                                 }).
			                GroupBy(p => p.Page, p => p.Item);
		}
	}
}
