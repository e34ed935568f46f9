/*
 * Keys the invoke-module action looks up in its parameters; all except the loop-context key also
 * appear in its advertised parameter set.
 */
namespace Zalvavia.Workflow.Extension.Modules
{
    public static class ParameterNames
    {
        public const string IsLoopContext = "is_loop_context";

        public const string ModuleFile = "#automator_module";

        public const string ReportError = "report_error";

        public const string SaveErrorTo = "save_error_to";

        public const string SaveSuccessTo = "save_success_to";
    }
}
