using System;
using System.Globalization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Short forms of <see cref="IParameters.GetParameterResolved(string, bool, string)"/> that the
    /// extensions call; a missing parameter gives the default value, so callers can trim the result.
    /// </summary>
    public static class ParametersExtensions
    {
        public static string GetParameterResolved(this IParameters parameters, string name, string defaultValue = "")
            => GetParameterResolved(parameters, name, false, defaultValue);

        /// <summary>
        /// escape resolves the variables for use inside a regular expression (isRegexScope).
        /// </summary>
        public static string GetParameterResolved(this IParameters parameters, string name, bool escape, string defaultValue = "")
            => parameters.GetParameterResolved(name, escape, defaultValue) ?? string.Empty;

        /// <summary>
        /// Resolved value converted to T; defValue when the parameter is missing ("" for a string).
        /// </summary>
        public static T GetParameterResolved<T>(this IParameters parameters, string name, T defValue = default)
        {
            string value = parameters.GetParameterResolved(name, false, null);
            if (value != null)
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            return defValue is null && typeof(T) == typeof(string) ? (T)(object)string.Empty : defValue;
        }
    }
}
