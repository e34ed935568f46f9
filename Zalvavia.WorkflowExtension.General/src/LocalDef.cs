/*
 * Holds string constants whose values repeat each constant's name in lower case. Code can
 * therefore refer to a report text key by a compile-time name instead of retyping the literal.
 * Because these are const, each value is copied into any assembly that uses it when that assembly
 * is compiled, so a changed value reaches it only after it is rebuilt. The keys are grouped
 * loosely by topic: file and folder checks, expected-versus-actual pairs, variable comparisons,
 * symbolic links, and encoding or decoding of input.
 */
namespace Zalvavia.Workflow.Extension.General;

public static class LocalDef
{


	/// <summary>
	/// Every key here except two begins with the i18n_txt_rpt_general_ prefix. New entries should
	/// keep the same name-to-value pattern so that a key can be found from its constant name.
	/// </summary>
	public const string I18N_TXT_RPT_GENERAL_MAX_FILE_SIZE_EXCEEDED         = "i18n_txt_rpt_general_max_file_size_exceeded";
	public const string I18N_TXT_RPT_GENERAL_EMPTY_FOLDER                   = "i18n_txt_rpt_general_empty_folder";
	public const string I18N_TXT_RPT_GENERAL_ERROR                          = "i18n_txt_rpt_general_error";
	public const string I18N_TXT_RPT_GENERAL_INVALID_SYNTAX                 = "i18n_txt_rpt_general_invalid_syntax";
	public const string I18N_TXT_RPT_GENERAL_INVALID_FILES_FOUND            = "i18n_txt_rpt_general_invalid_files_found";
	public const string I18N_TXT_RPT_GENERAL_INVALID_NUMBER_OF_FILES_FOUND  = "i18n_txt_rpt_general_invalid_number_of_files_found";
	public const string I18N_TXT_RPT_GENERAL_EXPECTED                       = "i18n_txt_rpt_general_expected";
	public const string I18N_TXT_RPT_GENERAL_EXPECTED_CHECKSUM              = "i18n_txt_rpt_general_expected_checksum";
	public const string I18N_TXT_RPT_GENERAL_PROVIDED_CHECKSUM              = "i18n_txt_rpt_general_provided_checksum";
	public const string I18N_TXT_RPT_GENERAL_FOUND                          = "i18n_txt_rpt_general_found";
	public const string I18N_TXT_RPT_GENERAL_ACTUAL                         = "i18n_txt_rpt_general_actual";
	public const string I18N_TXT_RPT_GENERAL_FOLDER_NOT_FOUND               = "i18n_txt_rpt_general_folder_not_found";
	public const string I18N_TXT_RPT_GENERAL_INVALID_FOLDERS                = "i18n_txt_rpt_general_invalid_folders";
	public const string I18N_TXT_RPT_GENERAL_MISSING_FILES                  = "i18n_txt_rpt_general_missing_files";
	public const string I18N_TXT_RPT_GENERAL_ACCESS_DENIED                  = "i18n_txt_rpt_general_access_denied";
	public const string I18N_TXT_RPT_GENERAL_INVALID_FILE_ATTRIBUTE         = "i18n_txt_rpt_general_invalid_file_attribute";
	public const string I18N_TXT_RPT_GENERAL_INVALID_FILE_CONTENT           = "i18n_txt_rpt_general_invalid_file_content";
	/// <summary>
	/// MISMATCH1 and MISMATCH2 are two separate keys, and the trailing digit is part of both the
	/// constant name and the value.
	/// </summary>
	public const string I18N_TXT_RPT_GENERAL_VARIABLE_MISMATCH1             = "i18n_txt_rpt_general_variable_mismatch1";
	public const string I18N_TXT_RPT_GENERAL_VARIABLE_MISMATCH2             = "i18n_txt_rpt_general_variable_mismatch2";
	public const string I18N_TXT_RPT_GENERAL_VARIABLE_MATCH                 = "i18n_txt_rpt_general_variable_match";
	public const string I18N_TXT_RPT_GENERAL_INFO_OUTPUT                    = "i18n_txt_rpt_general_info_output";
	public const string I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST            = "i18n_txt_rpt_general_file_does_not_exist";
	/// <summary>
	/// This key and the next one break the common prefix. This one has neither a txt_ nor a
	/// general_ segment, and the next one has no general_ segment, so a search by the shared prefix
	/// misses both.
	/// </summary>
	public const string I18N_RPT_CANNOT_FIND_FILE_OR_FOLDER                 = "i18n_rpt_cannot_find_file_or_folder";
	public const string I18N_TXT_RPT_OR                                     = "i18n_txt_rpt_or";
	public const string I18N_TXT_RPT_GENERAL_COULD_NOT_CREATE_SYMLINK 		= "i18n_txt_rpt_general_could_not_create_symlink";
	public const string I18N_TXT_RPT_GENERAL_NO_TEXT_OR_PATH              	= "i18n_txt_rpt_general_no_text_or_path";
	public const string I18N_TXT_RPT_GENERAL_MISSING_FILE_OR_VARIABLE      	= "i18n_txt_rpt_general_missing_file_or_variable";
	public const string I18N_TXT_RPT_GENERAL_FAILED_TO_READ_INPUT_FILE     	= "i18n_txt_rpt_general_failed_to_read_input_file";
	public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_ENCODE_INPUT        	= "i18n_txt_rpt_general_unable_to_encode_input";
	public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_DECODE_INPUT        	= "i18n_txt_rpt_general_unable_to_decode_input";
	public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_SAVE_RESULT_TO_FILE 	= "i18n_txt_rpt_general_unable_to_save_result_to_file";
	public const string I18N_TXT_RPT_GENERAL_DECODING_ONLY_TO_FILE 				= "i18n_txt_rpt_general_decoding_only_to_file";
	public const string I18N_TXT_RPT_GENERAL_PROVIDE_PATH_TO_FILE 				= "i18n_txt_rpt_general_provide_path_to_file";
}
