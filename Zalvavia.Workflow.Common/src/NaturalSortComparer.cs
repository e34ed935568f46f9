using System;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Natural sort of strings ("abc2" before "abc10") with the given comparison for the text
    /// parts; the NaturalSort.Extension package's comparer under this library's namespace.
    /// </summary>
    public class NaturalSortComparer : NaturalSort.Extension.NaturalSortComparer
    {
        public NaturalSortComparer(StringComparison comparison)
            : base(comparison)
        {
        }
    }
}
