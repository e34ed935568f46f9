/*
 * Equality comparer for search parameters: two parameters match when both are null, or when key,
 * alias and input mask agree ignoring case and the mandatory flag is equal.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SearchParameterTypeComparer : IEqualityComparer<SearchParameterType>
    {
        /// <inheritdoc />
        public bool Equals(SearchParameterType? x, SearchParameterType? y)
        {
            if (x == null && y == null)
                return true;

            if (x == null || y == null)
                return false;

            // Operator is not compared, so parameters that differ only by operator count as equal.
            return
                string.Equals(x.Key, y.Key, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.Alias, y.Alias, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(x.InputMask, y.InputMask, StringComparison.OrdinalIgnoreCase) &&
                x.IsMandatory.Equals(y.IsMandatory);
        }

        /// <inheritdoc />
        public int GetHashCode(SearchParameterType obj)
        {
            // Hashes the lower-cased alias, or the key when alias is null; for example, alias
            // "Name" with key "N" hashes as "name".
            return (obj.Alias ?? obj.Key).ToLowerInvariant().GetHashCode();
        }
    }
}
