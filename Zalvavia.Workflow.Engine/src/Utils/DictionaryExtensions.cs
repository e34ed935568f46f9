/*
 * Reads optional settings from a string-to-string argument dictionary. GetFlagIfPresent turns a
 * present key into a bool. SetValueIfFlagIsInDictionary passes that bool to a callback only when
 * the key exists. SetVariableIfValueIsInDictionary converts the value of one of several keys into
 * the variable's type.
 */
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Engine.Utils
{
    public static class DictionaryExtensions
    {

        public static void SetValueIfFlagIsInDictionary(this IReadOnlyDictionary<string, string> args, string key, Action<bool> setValueAction)
        {
            bool? result = args.GetFlagIfPresent(key);
            if (result.HasValue)
            {
                setValueAction(result.Value);
            }
        }

        public static void SetVariableIfValueIsInDictionary<T>(this IReadOnlyDictionary<string, string> dictionary, ref T variable, params string[] keyNames)
        {
            // Keys are tried from last to first, so the last listed key that exists wins; with
            // keys ("a", "b") both present, the value of "b" is converted.
            foreach (string keyName in keyNames.Reverse())
            {
                if (dictionary.TryGetValue(keyName, out string? value))
                {
                    variable = (T) Convert.ChangeType(value, typeof(T));
                    return;
                }
            }
        }

        public static bool? GetFlagIfPresent(this IReadOnlyDictionary<string, string> args, string key)
        {
            if (!args.TryGetValue(key, out string? value))
            {
                return null;
            }

            // A present key with an empty or null value counts as true, so a bare flag such as
            // "-x" mapped to "" yields true; any other text goes through ToBool.
            return string.IsNullOrEmpty(value) || value.ToBool();
        }
    }
}
