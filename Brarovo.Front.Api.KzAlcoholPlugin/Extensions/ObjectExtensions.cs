using System.Collections.Generic;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	/// <summary>
	/// Коллекция методов расширения для <see cref="object"/>
	/// </summary>
	public static class ObjectExtensions
	{
		/// <summary>
		/// Указанный объект равен одному из целей
		/// </summary>
		/// <remarks>
		/// Метод полезен когда необходимо сравнить два возможных значения, например
		/// <code>
		/// var obj = ...
		/// var isValid = obj.In(ValidValue1, ValidValue2);
		/// </code>
		/// </remarks>
		public static bool In<T>(this T objectToCompare, T object1, T object2)
		{
			// EqualityComparer<T>.Default handles null without throwing, so a null object equals a
			// null target, and it calls any Equals override of T.
			return EqualityComparer<T>.Default.Equals(objectToCompare, object1) ||
			       EqualityComparer<T>.Default.Equals(objectToCompare, object2);
		}

		/// <summary>
		/// Указанный объект не равен ни одному из целей
		/// </summary>
		/// <remarks>
		/// Метод полезен когда необходимо сравнить два возможных значения, например
		/// <code>
		/// var obj = ...
		/// var isValid = obj.NotIn(InvalidValue1, InvalidValue2);
		/// </code>
		/// </remarks>
		public static bool NotIn<T>(this T objectToCompare, T object1, T object2)
		{
			return !objectToCompare.In(object1, object2);
		}
	}
}
