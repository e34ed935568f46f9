/*
 * Holds the fixed category and subject labels the action reports, and the parameter names its
 * Execute reads.
 */
namespace Zalvavia.Workflow.Extension.eCTD.CA;

public static class MetaDataConstants
{
    public const string Category = "eCTD";
    public const string SubjectCa = "CA";
}

public static class ParameterNames
{
    public const string ParseDtd = "parse_dtd";
    public const string SaveApplicationScopeTo = "save_application_scope_to";
    public const string SaveResultToFile = "save_result_to_file";
}
