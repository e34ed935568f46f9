namespace Zalvavia.Workflow.Extension.eCTD.FDA
{
    public static class LocalDef
    {
        /// <summary>
        /// Key of the parameter that gives the current-view path.
        /// </summary>
        public const string P_PATH_CURRENT_VIEW = "p_path_current_view";

        /// <summary>
        /// Cannot generate parent reference to FDA Application because parent sequence cannot be read.:  File or directory could not be found or analyzed!
        /// </summary>
        public const string I18N_TXT_RPT_FDA_CANNOT_GET_PARENT_TYPE = "i18n_txt_rpt_fda_cannot_get_parent_type";
        /// <summary>
        /// Submission type of parent application as found in FDA regional-file !
        /// </summary>
        public const string I18N_TXT_RPT_FDA_PARENT_SUBM_TYPE = "i18n_txt_rpt_fda_parent_subm_type";
        /// <summary>
        /// Syntax error in {1}/{2}: <display-file ID="{3}">...</display-file> found in backbone {4}:Could not obtain value of attribute linktarget in xml-file!
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_FILE_REF_SYNTAX = "i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax";
    }
}
