/*
 * Parameter names that CustomFormAction declares and reads; the values match the PARAM_ constants
 * in LocalDef.
 */
namespace Zalvavia.Workflow.Extension.WebAccess;

public static class ParameterNames
{
    public const string FormJson = "form_json";
    public const string ReportError = "report_error";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveSuccessTo = "save_success_to";
    public const string Separator = "separator";
    public const string SessionId = "session_id";
}
