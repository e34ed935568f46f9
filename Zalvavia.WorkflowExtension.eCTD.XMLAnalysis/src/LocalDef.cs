/*
 * String constants for the XML analysis extension in two groups: message keys starting with
 * I18N_TXT_RPT_ and check-mode codes starting with MODE_. Each I18N value is the lowercase
 * spelling of its constant's own name. The mode codes are short strings rather than numbers, which
 * lets lettered variants such as 4a sit beside their base code 4.
 */
namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public static class LocalDef
	{
		/// <summary>
		/// The DTD and stylesheet path keys each come as a pair: a plain key, and the same key with
		/// a _casesensitive suffix on both the name and the value.
		/// </summary>
		public const string I18N_TXT_RPT_DTD_PATH_INVALID = "i18n_txt_rpt_dtd_path_invalid";
		public const string I18N_TXT_RPT_DTD_PATH_INVALID_CASESENSITIVE = "i18n_txt_rpt_dtd_path_invalid_casesensitive";
		public const string I18N_TXT_RPT_STYLE_PATH_INVALID = "i18n_txt_rpt_style_path_invalid";
		public const string I18N_TXT_RPT_STYLE_PATH_INVALID_CASESENSITIVE = "i18n_txt_rpt_style_path_invalid_casesensitive";
		public const string I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM = "i18n_txt_rpt_xmlanalysis_correct_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_MISSING_CHECKSUM = "i18n_txt_rpt_xmlanalysis_missing_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_PROVIDED_CHECKSUM = "i18n_txt_rpt_xmlanalysis_provided_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_NO_VALID_LEAF_ID = "i18n_txt_rpt_xmlanalysis_no_valid_leaf_id";
		public const string I18N_TXT_RPT_XMLANALYSIS_OP_IN_INITIAL_MUST_BE_NEW = "i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_FILE_REF_SYNTAX = "i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax";
		/// <summary>
		/// These three keys sort file references by sequence: same sequence, previous sequence
		/// only, and future sequence. The future one spells its name and value with href_ rather
		/// than ref_.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_IN_SAME_SEQ = "i18n_txt_rpt_xmlanalysis_ref_file_in_same_seq";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_ONLY_ALLOWED_IN_A_PREV_SEQ = "i18n_txt_rpt_xmlanalysis_ref_file_only_allowed_in_a_prev_seq";
		public const string I18N_TXT_RPT_XMLANALYSIS_HREF_FILE_IN_FUTURE_SEQ = "i18n_txt_rpt_xmlanalysis_href_file_in_future_seq";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_file_not_found";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NO_CONTENT = "i18n_txt_rpt_xmlanalysis_ref_file_no_content";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_LEAF_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_leaf_not_found";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_INDEX_FILE_NOT_LOADED = "i18n_txt_rpt_xmlanalysis_ref_index_file_not_loaded";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_INDEX_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_index_file_not_found";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_PATH_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_path_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FOLDER_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_folder_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FILENAME_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_filename_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS = "i18n_txt_rpt_xmlanalysis_ref_invalid_characters";
		public const string I18N_TXT_RPT_XMLANALYSIS_HISTORY_DIFFERS = "i18n_txt_rpt_xmlanalysis_history_differs";
		public const string I18N_TXT_RPT_XMLANALYSIS_HISTORY_IDENTICAL = "i18n_txt_rpt_xmlanalysis_history_identical";
		public const string I18N_TXT_RPT_XMLANALYSIS_CIRCULAR_REFS = "i18n_txt_rpt_xmlanalysis_circular_refs";
		public const string I18N_TXT_RPT_XMLANALYSIS_RELATIONSHIPS = "i18n_txt_rpt_xmlanalysis_relationships";
		/// <summary>
		/// The xpath retrieval keys end in prev, next and curr, while the comparing keys further
		/// down end in initial, previous and next, so the two sets are not spelled alike.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_PREV = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_prev";
		public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_NEXT = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_next";
		public const string I18N_TXT_RPT_XMLANALYSIS_CANNOT_RETRIEVE_XPATH_CURR = "i18n_txt_rpt_xmlanalysis_cannot_retrieve_xpath_curr";
		public const string I18N_TXT_RPT_XMLANALYSIS_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_validation_error";
		/// <summary>
		/// These keys, and the as_referenced_from key below, have no xmlanalysis_ segment in either
		/// name or value, unlike most keys around them.
		/// </summary>
		public const string I18N_TXT_RPT_MODIFIED_LEAF_HAS_IDENTICAL_CONTENT = "i18n_txt_rpt_modified_leaf_has_identical_content";
		public const string I18N_TXT_RPT_MODIFIED_LEAF_IS_NOT_AN_STF_LEAF = "i18n_txt_rpt_modified_leaf_is_not_an_stf_leaf";
		public const string I18N_TXT_RPT_CROSS_NODE_OPERATION = "i18n_txt_rpt_cross_node_operation";
		public const string I18N_TXT_RPT_AS_REFERENCED_FROM = "i18n_txt_rpt_as_referenced_from";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDVALUEINHISTORY = "i18n_txt_rpt_xmlanalysis_invalidvalueinhistory";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDVALUEINHISTORY_NOTFOUND = "i18n_txt_rpt_xmlanalysis_invalidvalueinhistory_notfound";
		public const string I18N_TXT_RPT_XMLANALYSIS_INVALIDHISTORY = "i18n_txt_rpt_xmlanalysis_invalidhistory";
		public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_INITIAL = "i18n_txt_rpt_xmlanalysis_comparing_initial";
		public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_PREVIOUS = "i18n_txt_rpt_xmlanalysis_comparing_previous";
		public const string I18N_TXT_RPT_XMLANALYSIS_COMPARING_NEXT = "i18n_txt_rpt_xmlanalysis_comparing_next";
		/// <summary>
		/// The identified-xml-files keys build on one another: a base key, an _inappropriate
		/// variant, a transition-error key, and that key plus _subject.
		/// </summary>
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_IN_SEQUENCE = "i18n_txt_rpt_identified_xml_files_in_sequence";
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_IN_SEQUENCE_INAPPROPRIATE = "i18n_txt_rpt_identified_xml_files_in_sequence_inappropriate";
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_WITH_TRANSITION_ERROR = "i18n_txt_rpt_identified_xml_files_with_transition_error";
		public const string I18N_TXT_RPT_IDENTIFIED_XML_FILES_WITH_TRANSITION_ERROR_SUBJECT = "i18n_txt_rpt_identified_xml_files_with_transition_error_subject";
		public const string I18N_TXT_RPT_XMLANALYSIS_DIFFERENCES_FOUND = "i18n_txt_rpt_xmlanalysis_differences_found";
		public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
		public const string I18N_TXT_RPT_VALUE_HAS_BEEN_CHANGED = "i18n_txt_rpt_value_has_been_changed";
		public const string I18N_TXT_RPT_XMLANALYSIS_MD5_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_md5_not_found";
		/// <summary>
		/// There are eight mode codes: 1 to 5, plus three lettered variants of 4. "4" and "4a" are
		/// distinct string values, and the only link between a variant and its base code here is
		/// the shared leading digit.
		/// </summary>
		public const string MODE_IDENTICAL_CHECKSUMS = "1";
		public const string MODE_STF_LEAF_MODIFYING_NON_STF_LEAF = "2";
		public const string MODE_INITIAL_SEQUENCE_ONLY_ALLOWS_NEW = "3";
		public const string MODE_CROSS_NODE_REFERENCE = "4";
		/// <summary>
		/// The lettered variants keep the CROSS_NODE_REFERENCE stem and add EU_11_10, EU_11_BP2 or
		/// CH_11_10 to it; their values are just 4a, 4b and 4c.
		/// </summary>
		public const string MODE_CROSS_NODE_REFERENCE_EU_11_10 = "4a";
		public const string MODE_CROSS_NODE_REFERENCE_EU_11_BP2 = "4b";
		public const string MODE_CROSS_NODE_REFERENCE_CH_11_10 = "4c";
		public const string MODE_META_DATA_CHANGE = "5";
	}
}
