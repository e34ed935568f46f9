/*
 * Holds string constants for the module. These are localization keys for report messages,
 * parameter names and the allowed algorithm choices, names of result variables, and metadata
 * labels for the module.
 */
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;
using Zalvavia.Workflow.Extension.CVM.Categorization.Rankers;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Extension.CVM;

public static class LocalDef
{
	/// <summary>
	/// Each value is a localization key, not display text, and equals its constant name in lower
	/// case.
	/// </summary>
	public const string I18N_TXT_RPT_CVM_NO_TEXT_INPUT = "i18n_txt_rpt_cvm_no_text_input";
	public const string I18N_TXT_RPT_CVM_INVALID_ALGORITHM = "i18n_txt_rpt_cvm_invalid_algorithm";
	public const string I18N_TXT_RPT_CVM_INVALID_CATEGORY = "i18n_txt_rpt_cvm_invalid_category";
}

public static class ParameterNames
{
	/// <summary>
	/// Each value is the lower snake_case key itself, so changing a value changes the key, not just
	/// the C# name.
	/// </summary>
	public const string Algorithm = "algorithm";
	public const string CreateFindingIfInvalid = "create_finding_if_invalid";
	public const string ExpectedCategory = "expected_category";
	public const string InputFile = "input_file";
	public const string InputText = "input_text";
	public const string MaxTokenLength = "max_token_length";
	public const string MinConfidence = "min_confidence";
	public const string MinDifference = "min_difference";
	public const string ParentCategory = "parent_category";
	public const string ReportError = "report_error";
	public const string SaveConfidenceTo = "save_confidence_to";
	public const string SaveErrorTo = "save_error_to";
	public const string SaveRankTo = "save_rank_to";
	public const string SaveRankingTo = "save_ranking_to";
	public const string SaveValidTo = "save_valid_to";
	public const string TokenCount = "token_count";

	// choice
	public const string AlgorithmNgram = "ngram";
	/// <summary>
	/// Together with AlgorithmNgram, this is an allowed value for the Algorithm parameter, not a
	/// parameter name.
	/// </summary>
	public const string AlgorithmShortWords = "shortwords";

	/// <summary>
	/// Variable names carry a "CVM." prefix, unlike the snake_case parameter keys above.
	/// </summary>
	public const string VariableResult = "CVM.probability";
	public const string VariableValid = "CVM.valid";
}

public static class MetaDataConstants
{
	/// <summary>
	/// Labels for the module's category and subject.
	/// </summary>
	public const string Category = "Content Validation Module";
	public const string Subject = "Language/Category validation";
}
