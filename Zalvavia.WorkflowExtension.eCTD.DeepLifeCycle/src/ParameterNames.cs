/*
 * Holds string keys for parameters, each value being its member name in lower snake case.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle
{
	public static class ParameterNames
	{
		public const string IgnoreDtd = "ignore_dtd";
		public const string Pattern = "pattern";
		public const string PerformDeepCheck = "perform_deep_check";
		public const string SaveExecutionStatusTo = "save_execution_status_to";
		public const string SuppressPastFindings = "suppress_past_findings";
		public const string XmlFile = "xml_file";
	}
}
