/*
 * Holds the localisation keys used for life-cycle deep-scan report messages, each value being its
 * constant's name in lower case.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle
{
	public static class LocalDef
	{
		/// <summary>
		/// The next seven keys pair with the seven EnumLifeCyclePatterns members;
		/// BranchingAppendStf has its own key apart from BranchingAppend.
		/// </summary>
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_MULTIPLEDELETE = "i18n_txt_rpt_lcm_deepscan_multipledelete";
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_OPERATIONONDELETED = "i18n_txt_rpt_lcm_deepscan_operationondeleted";
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGAPPEND = "i18n_txt_rpt_lcm_deepscan_branchingappend";
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGAPPEND_STF = "i18n_txt_rpt_lcm_deepscan_branchingappend_stf";
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGREPLACE = "i18n_txt_rpt_lcm_deepscan_branchingreplace";
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_BRANCHINGDELETE = "i18n_txt_rpt_lcm_deepscan_branchingdelete";
		public const string I18N_TXT_RPT_LCM_DEEPSCAN_APPENDONAPPEND = "i18n_txt_rpt_lcm_deepscan_appendonappend";
		/// <summary>
		/// Keys from here on are detail phrases for a finding rather than pattern names, covering
		/// deletion, an already deleted target, branching, and leaves already replaced, appended or
		/// deleted.
		/// </summary>
		public const string I18N_TXT_RPT_LCM_DELETED_AT = "i18n_txt_rpt_lcm_deleted_at";
		public const string I18N_TXT_RPT_LCM_TARGET_ALREADY_DELETED_AT = "i18n_txt_rpt_lcm_target_already_deleted_at";
		public const string I18N_TXT_RPT_LCM_LEAF_CAUSES_BRANCH_AT = "i18n_txt_rpt_lcm_leaf_causes_branch_at";
		public const string I18N_TXT_RPT_LCM_LEAF_ALREADY_REPLACED_IN_SEQUENCE = "i18n_txt_rpt_lcm_leaf_already_replaced_in_sequence";
		public const string I18N_TXT_RPT_LCM_LEAF_ALREADY_APPENDED_IN_SEQUENCE = "i18n_txt_rpt_lcm_leaf_already_appended_in_sequence";
		public const string I18N_TXT_RPT_LCM_LEAF_ALREADY_DELETED_IN_SEQUENCE = "i18n_txt_rpt_lcm_leaf_already_deleted_in_sequence";
	}
}
