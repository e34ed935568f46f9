using System.Globalization;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for "true", "yes", "on" and "1" (any case, surrounding blanks ignored); anything
        /// else, including null, is false.
        /// </summary>
        public static bool ToBool(this string value)
            => value?.Trim().ToLowerInvariant() is "true" or "yes" or "on" or "1";

        /// <summary>
        /// True if the text is a number in invariant notation, e.g. "0003", "-1" or "2.5".
        /// </summary>
        public static bool IsNumeric(this string value)
            => double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _);

        /// <summary>
        /// Tidies a naming pattern after placeholders were replaced by empty values: doubled
        /// hyphens become one, hyphens at the start or end of a folder/name part are removed and
        /// empty folders ("//") are dropped, e.g. "m1/-/eu-/-x--y.pdf" gives "m1/eu/x-y.pdf".
        /// </summary>
        public static string ReplaceOrphanedHyphensAndEmptyFolders(this string value)
        {
            var result = Regex.Replace(value, "-{2,}", "-");
            result = Regex.Replace(result, "(?<=^|/)-+|-+(?=/|$)", string.Empty);
            return Regex.Replace(result, "/{2,}", "/");
        }

        /// <summary>
        /// Puts <paramref name="escapeChar"/> before each character of the text that is one of
        /// <paramref name="charsToEscape"/>, e.g. "a.b" with '\' and '.' gives "a\.b".
        /// </summary>
        public static string Escape(this string value, char escapeChar, ICollection<char> charsToEscape)
            => string.Concat(value.Select(c => charsToEscape.Contains(c) ? $"{escapeChar}{c}" : c.ToString()));
    }
}
