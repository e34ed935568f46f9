namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	/// <summary>
	/// Values of the check_mode parameter of LeafCheck_PathAndFileSyntax: "path" checks the
	/// folder segments of an href only, "file" its file name only.
	/// </summary>
	public static class CheckModeValues
	{
		public const string PATH = "path";
		public const string FILE = "file";
	}
}
