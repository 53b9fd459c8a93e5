/*
 * Compares TN VED codes by their digits alone and ignores all other characters. It also checks
 * that a code string holds only digits and whitespace.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Extensions
{
	internal static class OuterEconomicActivityNomenclatureCodeExtensions
	{
		public static bool IsAnyOf(this IOuterEconomicActivityNomenclatureCode code, IEnumerable<string> targets)
		{
			// Returns true at the first matching target. An empty target list gives false.
			foreach (var target in targets)
			{
				if (code.Is(target))
					return true;
			}

			return false;
		}

		public static bool Is(this IOuterEconomicActivityNomenclatureCode code, string target)
		{
			return code != null && code.OuterEanCode.Is(target);
		}

		/// <summary>
		/// Walks both strings in step, skipping non-digits in each, and fails on the first
		/// differing digit. For example, "2208 40" matches "2208-40" but not "220840 1". A null
		/// target throws.
		/// </summary>
		public static bool Is(this string source, string target)
		{
			if (source == null)
				return false;

			var sourceLength = source.Length;
			var targetLength = target.Length;
			var i = 0;
			var j = 0;
			while (i < sourceLength || j < targetLength)
			{
				while (j < targetLength && !char.IsDigit(target[j]))
					j++;

				while (i < sourceLength && !char.IsDigit(source[i]))
					i++;

				// Once either string runs out of digits, they match only if the other has none
				// left too.
				if (i == sourceLength || j == targetLength)
					return i == sourceLength && j == targetLength;

				if (source[i] != target[j])
					return false;

				i++;
				j++;
			}

			return true;
		}

		/// <summary>
		/// True only for strings made of digits and whitespace with at least one digit. For
		/// example, "  " and "22.08" both give false.
		/// </summary>
		public static bool IsValidTnVed(this string source)
		{
			if (source == null)
				return false;

			var digits = 0;
			foreach (var c in source)
			{
				if (char.IsDigit(c))
					digits++;
				else if (!char.IsWhiteSpace(c))
					return false;
			}

			return digits > 0;
		}
	}
}
