/*
 * Names of action parameters, read through IActionParameters.GetParameterResolved. Each action
 * lists the ones it accepts in its Parameters set, as STFCheck_ValidValuesAction does with five of
 * them.
 */
namespace Zalvavia.Workflow.Extension.eCTD.STF;

public static class ParameterNames
{
    // ReSharper disable InconsistentNaming
    public const string Backbones = "backbones";
    public const string CheckAllSequences = "check_all_sequences";
    public const string CheckTargetExists = "check_target_exists";
    /// <summary>
    /// Used with XpathValidValues: one names the valid-values XML file, the other the XPath
    /// template checked in it, whose {0}, {1} and {2} take the node's name, info-type and text.
    /// </summary>
    public const string FilepathValidValues = "filepath_valid_values";
    public const string IndexFile = "index_file";
    public const string ParseDtd = "parse_dtd";
    public const string Regex = "regex";
    public const string ReportErrors = "report_errors";
    public const string SaveErrorsTo = "save_errors_to";
    public const string SaveResultsTo = "save_results_to";
    public const string SaveSuccessTo = "save_success_to";
    public const string XmlFile = "xml_file";
    /// <summary>
    /// STFCheck_ValidValuesAction runs this expression against each selected backbone file.
    /// </summary>
    public const string Xpath = "xpath";
    public const string XpathMetadata = "xpath_metadata";
    public const string XpathStfLeaf = "xpath_stf_leaf";
    public const string XpathToHref = "xpath_to_href";
    public const string XpathValidValues = "xpath_valid_values";
    public const string HideFindings = "hide_findings";
    public const string VariableWithStfLeafIds = "variable_with_stf_leaf_ids";
    // ReSharper restore InconsistentNaming
}
