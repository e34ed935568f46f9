using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Orders values by their text so that embedded numbers sort by value ("seq9" before
    /// "seq10"), ignoring case; descending when constructed with false.
    /// </summary>
    public class NaturalSortComparer<T> : IComparer<T>
    {
        private readonly NaturalSortComparer _comparer = new(StringComparison.CurrentCultureIgnoreCase);
        private readonly bool _isAscending;

        public NaturalSortComparer(bool inAscendingOrder = true)
        {
            _isAscending = inAscendingOrder;
        }

        public int Compare(T x, T y)
        {
            var result = _comparer.Compare(x?.ToString(), y?.ToString());
            return _isAscending ? result : -result;
        }
    }
}
