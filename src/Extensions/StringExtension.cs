/*
 * String checks over params arrays: a null test for a set of values, and a trimmed,
 * case-insensitive match against candidates.
 */
using System.Linq;

namespace Resto.Front.Api.DallaTra.Extensions
{
    internal static class StringExtension
    {
        /// <summary>
        /// True for a null or empty array or any null element. Empty strings do not count, so
        /// IsNull("a", "") is false.
        /// </summary>
        internal static bool IsNull(params string[] values)
        {
            if (IsParamsStringsNullOrEmpty(values))
            {
                return true;
            }
            return values.Any(x => x == null);
        }
        /// <summary>
        /// Only the candidates are trimmed, not value. " ab".EqualsCards("AB ") compares " ab" with
        /// "AB" and returns false. Null candidates never match.
        /// </summary>
        internal static bool EqualsCards(this string value, params string[] values)
        {
            if (string.IsNullOrEmpty(value) || IsParamsStringsNullOrEmpty(values))
            {
                return false;
            }

            return values.Any(item =>
                string.Equals(value, item?.Trim(), System.StringComparison.OrdinalIgnoreCase));
        }
        private static bool IsParamsStringsNullOrEmpty(string[] values)
        {
            return values == null || values.Length == 0;
        }
    }
}
