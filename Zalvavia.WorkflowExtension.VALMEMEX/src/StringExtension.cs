/*
 * Appends a period to a non-empty string lacking one; null, empty or period-ending input returns
 * unchanged.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public static class StringExtension
    {   
        public static string SetTrailingPeriod(this string oid)
        {
            if (!string.IsNullOrEmpty(oid) && !oid.EndsWith('.'))
            {
                oid += ".";
            }

            return oid;
        }
    }
}
