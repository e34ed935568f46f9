using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Common.Extensions
{
    public static class StringArrayExtensions
    {
        /// <summary>
        /// Parses command line arguments of the form "/flag" and "/key:value" into a dictionary
        /// with case-insensitive keys; a flag gets an empty value, the value is everything after
        /// the first ':' (so "/config:C:\cfg" keeps its drive colon). Arguments without a leading
        /// '/' are ignored; a repeated key keeps its last value. The entries are added to
        /// <paramref name="result"/> when one is given.
        /// </summary>
        public static Dictionary<string, string> ParseCommandLineArgs(this string[] args, Dictionary<string, string> result = null)
        {
            result ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in args ?? Array.Empty<string>())
            {
                if (arg == null || arg.Length < 2 || arg[0] != '/')
                {
                    continue;
                }

                var separator = arg.IndexOf(':');
                if (separator < 0)
                {
                    result[arg[1..]] = string.Empty;
                }
                else if (separator > 1)
                {
                    result[arg[1..separator]] = arg[(separator + 1)..];
                }
            }

            return result;
        }
    }
}
