/*
 * Localization keys for naming report messages, plus the node-extension and study element names
 * whose path steps the naming checks remove from element paths.
 */
namespace Zalvavia.Workflow.Extension.eCTD.Naming
{
    public static class LocalDef
    {
        /// <summary>
        /// Text placed between a failing leaf's context and its href; the ERROR2 key is used by the
        /// extension check and this one by every other check.
        /// </summary>
        public const string I18N_TXT_RPT_LEAF_ELEM_ERROR = "i18n_txt_rpt_leaf_elem_error";
        public const string I18N_TXT_RPT_LEAF_ELEM_ERROR2 = "i18n_txt_rpt_leaf_elem_error2";


        // eCTD
        public const string TXT_ECTD_ELEM_NODE_EXTENSION = "node-extension";
        public const string TXT_ECTD_ELEM_STUDY = "study";

        public const string I18N_TXT_RPT_NAMING_COULD_NOT_LOAD_NAMING_FILE = "i18n_txt_rpt_naming_could_not_load_naming_file";
    }
}
