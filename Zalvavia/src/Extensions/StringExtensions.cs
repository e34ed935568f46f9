using System.Text.RegularExpressions;

namespace Zalvavia.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// Turns a file wildcard into an anchored regular expression: '*' matches any run of
    /// characters, '?' one character, everything else stands for itself ("*.x?l" gives "^.*\.x.l$").
    /// </summary>
    public static string WildcardToRegex(this string pattern)
    {
        return "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
    }
}
