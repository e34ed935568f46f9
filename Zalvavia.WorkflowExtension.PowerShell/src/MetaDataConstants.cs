/*
 * Constant category and subject labels for metadata.
 */
namespace Zalvavia.Workflow.Extension.PowerShell;

public static class MetaDataConstants
{
    public const string Category = "Custom Rules";
    public const string SubjectGeneral = "Scripting";
}
