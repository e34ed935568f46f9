/*
 * String constants naming license keys. General and PowerShell take their value from nameof, so
 * they equal "General" and "PowerShell"; the others are literals, several in mixed case or with
 * underscores, so they must be matched exactly.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public static class LicenseKeys
    {
        public const string General = nameof(General);
        public const string Zip = "ZIP";
        public const string Xml = "XML";
        public const string PowerShell = nameof(PowerShell);
        public const string Ectd = "eCTD";
        public const string EuEctd = "EU_eCTD";
        public const string JpEctd = "JP_eCTD"; 
        public const string Jp = "JP";
        public const string UsEctd = "US_eCTD";
        public const string NeeS = "NeeS";
        public const string Pdf = "PDF";
    }
}
