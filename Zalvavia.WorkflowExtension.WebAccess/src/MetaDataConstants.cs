/*
 * Category and subject strings that the custom form action reports.
 */
namespace Zalvavia.Workflow.Extension.WebAccess;

public static class MetaDataConstants
{
    public const string CategoryInternal = "Internal";
    public const string SubjectWebAccess = "webAccess";
}
