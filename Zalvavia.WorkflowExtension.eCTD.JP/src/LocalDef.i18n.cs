/*
 * Holds string constants for a JP eCTD workflow extension: report-message localization keys,
 * metadata labels, and parameter names. The three static classes contain no logic and share no
 * state. Other code reads these fields, so only the string values matter at runtime. Changing a
 * value changes the text that callers pass or compare, while renaming a field only changes C#
 * references.
 */
namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    /// <summary>
    /// Each key's value is its field name in lowercase. A new key that keeps this pattern stays
    /// predictable, for example I18N_TXT_X becomes "i18n_txt_x".
    /// </summary>
    public static class LocalDef
    {
		#region JP
		/// <summary>
		/// The first fields cover href and lifecycle findings and carry the JP_RPT prefix. The
		/// fields from I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM onward sit in the same region but
		/// use the RPT_XMLANALYSIS prefix without JP.
		/// </summary>
		public const string I18N_TXT_JP_RPT_HREF_MUST_POINT_TO_CURRENT_SEQ = "i18n_txt_jp_rpt_href_must_point_to_current_seq";
		public const string I18N_TXT_JP_RPT_HREF_MUST_NOT_POINT_TO_CURRENT_SEQ = "i18n_txt_jp_rpt_href_must_not_point_to_current_seq";
		public const string I18N_TXT_JP_RPT_LCM_LEAF_ID_IDENTICAL_TO_PREVIOUS = "i18n_txt_jp_rpt_lcm_leaf_id_identical_to_previous";
		public const string I18N_TXT_JP_RPT_LCM_MODIFIED_NOT_EXISTING = "i18n_txt_jp_rpt_lcm_modified_not_existing";
		public const string I18N_TXT_JP_RPT_LCM_MODIFIED_ALREADY_GONE = "i18n_txt_jp_rpt_lcm_modified_already_gone";
		public const string I18N_TXT_JP_RPT_LCM_HREF_MUST_BE_IN_CURRENT_SEQU = "i18n_txt_jp_rpt_lcm_href_must_be_in_current_sequ";
		public const string I18N_TXT_JP_RPT_LCM_REFERENCE_MISSING_IN_CURRENT = "i18n_txt_jp_rpt_lcm_reference_missing_in_current";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_TITLE_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_title_in_current";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_CHECKSUM_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_checksum_in_current";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_CHECKSUMTYPE_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_checksumtype_in_current";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_OPERATION = "i18n_txt_jp_rpt_lcm_nomatch_operation";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_MODIFIED_NOT_EMTPY = "i18n_txt_jp_rpt_lcm_nomatch_modified_not_emtpy";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_SEQNUM_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_seqnum_in_current";
		public const string I18N_TXT_JP_RPT_LCM_NOMATCH_OPERATION_IN_CURRENT = "i18n_txt_jp_rpt_lcm_nomatch_operation_in_current";
		public const string I18N_TXT_JP_RPT_LCM_LEAF_ID_NOT_UNIQUE = "i18n_txt_jp_rpt_lcm_leaf_id_not_unique";
		public const string I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM = "i18n_txt_rpt_xmlanalysis_correct_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_PROVIDED_CHECKSUM = "i18n_txt_rpt_xmlanalysis_provided_checksum";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NOT_FOUND = "i18n_txt_rpt_xmlanalysis_ref_file_not_found";
		/// <summary>
		/// These three maximum-length keys line up by name with the MaxValuePath, MaxValueFolder
		/// and MaxValueFile parameter names below.
		/// </summary>
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_PATH_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_path_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FOLDER_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_folder_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FILENAME_LENGTH = "i18n_txt_rpt_xmlanalysis_ref_max_filename_length";
		public const string I18N_TXT_RPT_XMLANALYSIS_OP_IN_INITIAL_MUST_BE_NEW = "i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new";
		#endregion
    }
	/// <summary>
	/// Two fixed labels: the category "eCTD" and the subject "JP".
	/// </summary>
	public static class MetaDataConstants
    {
        public const string Category = "eCTD";
        public const string SubjectJp = "JP";
    }
    /// <summary>
    /// Each parameter name is a snake_case string. A caller that spells a name differently does not
    /// match these fields.
    /// </summary>
    public static class ParameterNames
    {
        public const string BackboneKey = "backbone_key";
        public const string CheckMode = "check_mode";
        public const string ForceIdReference = "force_id_reference";
        /// <summary>
        /// The file, folder and path maximums are three separate names, so each limit is set under
        /// its own key.
        /// </summary>
        public const string MaxValueFile = "max_value_file";
        public const string MaxValueFolder = "max_value_folder";
        public const string MaxValuePath = "max_value_path";
        public const string Operations = "operations";
        public const string ParseDtd = "parse_dtd";
        public const string StartCountingAfter = "start_counting_after";
        public const string SuppressPastFindings = "suppress_past_findings";
        public const string XmlFile = "xml_file";
        public const string XPath = "xpath";
    }
}
