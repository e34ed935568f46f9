/*
 * Expands "L10N[[key|arg|...]]" tags in a text into translated strings by using a caller-supplied
 * lookup function. Tags are resolved from the last one backwards, and each result is spliced back
 * in before the next search. Text with no tag is looked up whole. Any failure while parsing or
 * formatting leaves the input unchanged.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalvavia.JobManagementServices.Report.Contracts.Utils
{
    public static class LocalizationHelper
    {
        public static string Localize(this string i18NText, Func<string, string> localize, string defaultTranslation = null)
        {
            if (string.IsNullOrEmpty(i18NText))
            {
                return i18NText;
            }

            string i18Nvalue = i18NText;
            try
            {
                // Taking the last tag first means a tag nested inside another tag's arguments is
                // expanded before the enclosing one.
                int startGetArgsIndex = i18Nvalue.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
                if (startGetArgsIndex < 0)
                {
                    i18Nvalue = LocalizeWithDefault(i18NText, localize, defaultTranslation);
                }
                while (startGetArgsIndex >= 0)
                {
                    string tempString = i18Nvalue;
                    tempString = tempString.Substring(startGetArgsIndex + 6);
                    // The 6 skips past "L10N[["; if no "]]" follows, Substring throws and the
                    // catch returns the original text.
                    tempString = tempString.Substring(0, tempString.IndexOf("]]", StringComparison.Ordinal));
                    var i18NTag = tempString;

                    string[] argsStringList = tempString.Split('|');
                    var i18NArgsList = argsStringList.Skip(1).ToArray();
                    var translation = argsStringList[0];
                    // For "L10N[[greet|{def}Hi {0}|Bob]]", the key is "greet", the fallback is "Hi
                    // {0}" and the arguments are ["Bob"].
                    if (i18NArgsList.FirstOrDefault()?.StartsWith("{def}") == true)
                    {
                        translation = i18NArgsList.First().Substring(5);
                        i18NArgsList = i18NArgsList.Skip(1).ToArray();
                    }
                    var superString = LocalizeWithDefault(argsStringList[0], localize, translation);
                    // Matches balanced "{{...}}" blocks and "[mod_param:...]" or
                    // "[mod_param_lc:...]" tokens, which then become numbered placeholders that
                    // consume arguments.
                    var regex = new Regex(@"\{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|\[mod_param(_lc)?:.*?\]");
                    int placeholderIndex = 0;
                    foreach (Match m in regex.Matches(superString))
                    {
                        // Given "A {0} {{x}}", index 0 is taken, so "{{x}}" becomes "{1}", and
                        // Format then needs two arguments.
                        while (superString.Contains($"{{{placeholderIndex}}}"))
                        {
                            placeholderIndex++;
                        }

                        superString = superString.Replace(m.Value, $"{{{placeholderIndex++}}}");
                    }
                    tempString = string.Format(superString, i18NArgsList.ToArray<object>());
                    // 8 covers the "L10N[[" and "]]" delimiters around the tag body.
                    i18Nvalue = i18Nvalue.Remove(startGetArgsIndex, i18NTag.Length + 8)
                        .Insert(startGetArgsIndex, tempString);

                    startGetArgsIndex = i18Nvalue.LastIndexOf("L10N[[", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch
            {
                // Covers any parse or FormatException failure.
                return i18NText;
            }

            return i18Nvalue;
        }

        public static string LocalizeWithDefault(string i18NTag, Func<string, string> localize,
            string defaultTranslation = null)
        {
            var translation = localize(i18NTag);
            // A lookup that returns its key unchanged counts as missing, so the default is used,
            // or else the key.
            return translation != i18NTag ? translation : (defaultTranslation ?? i18NTag);
        }
    }
}
