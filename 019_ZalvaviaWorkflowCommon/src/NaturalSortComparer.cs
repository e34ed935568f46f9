using System;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// Ascending natural sort of strings with the given comparison for the text parts.
    /// </summary>
    public class NaturalSortComparer : NaturalSortComparer<string>
    {
        public NaturalSortComparer(StringComparison comparison)
            : base(true, comparison)
        {
        }
    }
}
