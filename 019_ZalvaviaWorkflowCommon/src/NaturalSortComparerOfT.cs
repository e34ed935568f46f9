using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Compares the text of values so that embedded numbers sort by value: "2" before "10",
    /// "seq9" before "seq10". Text parts are compared with the given string comparison; numbers
    /// equal in value sort the one with fewer leading zeros first.
    /// </summary>
    public class NaturalSortComparer<T> : IComparer<T>
    {
        private readonly bool _isAscending;
        private readonly StringComparison _comparison;

        public NaturalSortComparer(bool inAscendingOrder = true, StringComparison comparison = StringComparison.CurrentCultureIgnoreCase)
        {
            _isAscending = inAscendingOrder;
            _comparison = comparison;
        }

        public int Compare(T x, T y)
        {
            var result = CompareText(x?.ToString() ?? string.Empty, y?.ToString() ?? string.Empty);
            return _isAscending ? result : -result;
        }

        private int CompareText(string x, string y)
        {
            int ix = 0, iy = 0;
            while (ix < x.Length && iy < y.Length)
            {
                var partX = NextPart(x, ref ix);
                var partY = NextPart(y, ref iy);
                var result = char.IsDigit(partX[0]) && char.IsDigit(partY[0])
                    ? CompareNumbers(partX, partY)
                    : string.Compare(partX, partY, _comparison);
                if (result != 0)
                {
                    return result;
                }
            }

            return (x.Length - ix).CompareTo(y.Length - iy);
        }

        private static string NextPart(string text, ref int index)
        {
            var start = index;
            var isDigit = char.IsDigit(text[index]);
            while (index < text.Length && char.IsDigit(text[index]) == isDigit)
            {
                index++;
            }

            return text[start..index];
        }

        private static int CompareNumbers(string x, string y)
        {
            var trimmedX = x.TrimStart('0');
            var trimmedY = y.TrimStart('0');
            var result = trimmedX.Length != trimmedY.Length
                ? trimmedX.Length.CompareTo(trimmedY.Length)
                : string.CompareOrdinal(trimmedX, trimmedY);
            return result != 0 ? result : x.Length.CompareTo(y.Length);
        }
    }
}
