/*
 * Category and subject labels that all four actions in this extension report.
 */
namespace Zalvavia.Workflow.Extension.eCTD.AU;

public static class MetaDataConstants
{
    public const string Category = "eCTD";
    public const string SubjectAu = "AU";
}
