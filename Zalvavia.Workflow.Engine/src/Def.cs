using System.IO;

using Zalvavia.Data;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.License;
using Zalvavia.Workflow.ServiceAbstractions;


namespace Zalvavia.Workflow.Engine
{
    public static class Def
    {
        /// <summary>
        /// en-US
        /// </summary>
        public const string DEFAULT_CULTURE = "en-US";
        public const string MODPARAM_LOOP_COMPLETION = "always_mark_loop_items_as_complete";
        public const string PROFILE_MOD_PARAM_PREFIX = "[mod_param:";
        public const string PROFILE_MOD_PARAM_PREFIX_LC = "[mod_param_lc:";
        public const string PROFILE_MOD_PARAM_EXPRESSION = "[mod_param:{0}]";
        public const string PROFILE_MOD_PARAM_EXPRESSION_LC = "[mod_param_lc:{0}]";
        public const string PROFILE_MOD_PARAM_INDEX = "#index";
        public const string PROFILE_END_WORKFLOW = "[End Workflow]";
        public const string DEFAULT_DATETIME_FORMAT = "G";
        public const string LOOP_INIT_ID = "loopinitid"; // id of the init module in a loop to be ignored
        public const string LOOP_INIT_ABORT = "INIT_ABORT"; // used to break out of a loop
        public const string PROFILE_DEPENDSON_RESUME_AT = "[resume_at]"; // to resume a module at the specified activity or module
        public const string PROFILE_DEPENDSON_SUSPEND = "[*]";
        public const string PROFILE_DEPENDSON_TEXT = "[text]";
        public const string PROFILE_SNAPSHOT_INFO = "SnapshotInfo:";

        // neutral values for indicating different delivery formats ("AppBased" used by Snapshots)
#pragma warning disable S1075
        public const string PROFILE_FORMAT_ECTD = "eCTD";
        public const string PROFILE_FORMAT_NEES = "NeeS";
        public const string PROFILE_FORMAT_VNEES = "VNeeS";
        public const string PROFILE_FORMAT_SEQUENCE_BASED = "SequenceBased";
#pragma warning restore S1075
	    public const string PROFILE_FORMAT_FILE = "File";
        public const string PROFILE_FORMAT_APP_BASED = "AppBased";
        public const string PROFILE_FORMAT_NONE = "None";

        // neutral value for indicating profile execution mode
        public const string EXECUTION_MODE_RESUMING = "resuming";
        public const string EXECUTION_MODE_RUNNING = "running";

        // neutral value to indicate secrets in export of filled profiles
        public const string HIDDEN_SECRET_PLACEHOLDER = "HIDDEN SECRET";
        public const string PARAM_RULE_FAILED_BOOL = "save_rule_failed_to";
        public const string RUNTIME_VARIABLE_REGEX_PREFIX = "[regex]";
        public const string FILE_FILTER_XML  = "*.xml";
        public const string FILE_EXTENSION_HTML = ".html";
        public const string FILE_EXTENSION_XML = ".xml";
        public const string FILE_TYPE_PDF = "pdf";
        public const string PARAM_IMPLEMENTATION_INDEX = "r_implementationindex";
        public const string PARAM_RULE_OUT_FILE = "out_file";
        public const string PARAM_RULE_OUT_VAR = "out_var";

        public const string RESOURCE_NODE_ELEMENT = "data";
        public const string RESOURCE_NODE_NAME_ATTRIBUTE = "name";
        public const string RESOURCE_NODE_XPATH_PATTERN = "data[@name='{0}']";
        public const string RESOURCE_NODE_VALUE_ELEMENT = "value";
        public const string RESOURCE_NODE_COMMENT_ELEMENT = "comment";
        public const string RESOURCE_GENERAL = "General";

        // Marker for resources stored in different subfolder
        public const string CONFIG_FOLDER_RESOURCES = "Resources";

        // separator for file names in a file list (used as a parameter)
        public const char PATH_SEPARATOR_IN_LIST = '|';
        public const string TXT_XML_VERSION = "1.0";
        public const string TXT_YES_SMALL = "yes";
        public const string I18N_TXT_RPT_ERROR = "i18n_txt_rpt_error";
        public const string BASELINE_OPTIMIZATION_CACHE_FILE = "optimization.cache";
        public const string EXTENDED_PROFILE_SUFFIX = "_Extended";
        public const string PREFLIGHT_PROFILE_SUFFIX = "_Preflight";
        public const string PROGRESS_MAIN = "main";
        public const string PROGRESS_STEP = "step";
        public const string PROGRESS_TRIGGERED_MARKER = "Triggered";

        public static class ExitCode {
          public static int TriggeredProfileCannotBeLoaded = -10; // Exit code to be used when a triggered profile cannot be loaded.
        }
    }
}
