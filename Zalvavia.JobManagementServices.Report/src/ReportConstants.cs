/*
 * Holds the string constants the report code shares. Most are keys whose value is the name with a
 * leading "__". Others are section ids, attribute names, folder and file names, and format strings
 * for rule-specific keys. The rest are a regex and literal marker tags for style, column and link
 * markup. There is no logic or state, only compile-time constants, so code that matches on these
 * must use the string values rather than the field names.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts
{
    /// <summary>
    /// Provides constant values, such as commonly used file names and paths.
    /// </summary>
    public class ReportConstants
    {
        /// <summary>
        /// Each of these values is the field name with "__" in front, apart from the cases noted
        /// below; code that compares keys must use the value as written.
        /// </summary>
        public const string I18N_RPT_JOB_ID = "__I18N_RPT_JOB_ID";
        public const string I18N_RPT_DATETIME_UTC = "__I18N_RPT_DATETIME_UTC";
        public const string I18N_RPT_DATETIME = "__I18N_RPT_DATETIME";
        public const string I18N_RPT_USERNAME = "__I18N_RPT_USERNAME";
        public const string I18N_RPT_SEQUENCE = "__I18N_RPT_SEQUENCE";
        public const string I18N_RPT_APP_PATH = "__I18N_RPT_APP_PATH";
        public const string I18N_RPT_APPLICATION = "__I18N_RPT_APPLICATION";
        public const string I18N_RPT_RUNTIME = "__I18N_RPT_RUNTIME";
        public const string I18N_RPT_HEADER_DESCRIPTION = "__I18N_RPT_HEADER_DESCRIPTION";
        public const string I18N_RPT_PROFILE = "__I18N_RPT_PROFILE";
        public const string I18N_RPT_PROFILESTATUS = "__I18N_RPT_PROFILESTATUS";
        public const string I18N_RPT_COPYRIGHT = "__I18N_RPT_COPYRIGHT";
        /// <summary>
        /// The value spells "FOLD_ALL" with an underscore that the field name lacks; the same holds
        /// for UNFOLDALL on the next line.
        /// </summary>
        public const string I18N_RPT_FOLDALL = "__I18N_RPT_FOLD_ALL";
        public const string I18N_RPT_UNFOLDALL = "__I18N_RPT_UNFOLD_ALL";
        public const string I18N_RPT_TABLE_OF_CONTENT = "__I18N_RPT_TABLE_OF_CONTENT";
        public const string I18N_RPT_ADMINISTRATIVE_INFORMATION = "__I18N_RPT_ADMINISTRATIVE_INFORMATION";
        public const string I18N_RPT_GROUPED_APPLICATION = "__I18N_RPT_GROUPED_APPLICATION";
        public const string I18N_RPT_GENERAL_INFORMATION = "__I18N_RPT_GENERAL_INFORMATION";
        public const string I18N_RPT_STRUCTURED_OVERVIEW = "__I18N_RPT_STRUCTURED_OVERVIEW";
        public const string I18N_RPT_DETAILS = "__I18N_RPT_DETAILS";
        public const string I18N_RPT_ADDITIONAL_INFORMATION = "__I18N_RPT_ADDITIONAL_INFORMATION";
        public const string I18N_RPT_OVERVIEW_START = "__I18N_RPT_OVERVIEW_START";
        public const string I18N_RPT_OVERVIEW_END = "__I18N_RPT_OVERVIEW_END";
        public const string I18N_RPT_SKIPPED = "__I18N_RPT_SKIPPED";
        public const string I18N_RPT_APPENDIX = "__I18N_RPT_APPENDIX";
        /// <summary>
        /// Unlike the other keys, this value is lowercase and has no "RPT" part.
        /// </summary>
        public const string I18N_COPYRIGHT = "__i18n_copyright";
        public const string I18N_RPT_LOGO_BASE64 = "__I18N_RPT_LOGO_BASE64";
        public const string I18N_RPT_STYLESHEET_MAIN = "__I18N_RPT_STYLESHEET_MAIN";
        // message texts
        public const string I18N_RPT_TEXT_OK = "__I18N_RPT_TEXT_OK";
        public const string I18N_RPT_RESULT_TEXT_PASSED = "__I18N_RPT_RESULT_TEXT_PASSED";
        public const string I18N_RPT_RESULT_TEXT_WARNINGS = "__I18N_RPT_RESULT_TEXT_WARNINGS";
        public const string I18N_RPT_RESULT_TEXT_FAILED = "__I18N_RPT_RESULT_TEXT_FAILED";

        /// <summary>
        /// This value has no leading "__", so it does not share the prefix of the other I18N_RPT
        /// keys.
        /// </summary>
        public const string I18N_RPT_CLICK_HERE = "I18N_RPT_CLICK_HERE";


        // reserved report ids (sections)
        public const string SECTION_ID_ADMIN1 = "admin1";
        public const string SECTION_ID_ADMIN2 = "admin2";
        /// <summary>
        /// These are attribute names in lower snake case, written without any prefix.
        /// </summary>
        public const string ATTRIBUTE_CONFIG_PACKAGE_VERSION = "config_package_version";
        public const string ATTRIBUTE_PROFILE_VERSION = "profile_version";
        public const string ATTRIBUTE_PROFILE_STATUS = "profile_status";
        public const string ATTRIBUTE_MAIN_REPORT_FILE = "main_report_file";
        public const string ATTRIBUTE_SYSTEM_VERSION = "system_version";
        public const string ATTRIBUTE_PANELS = "panels";
        public const string I18N_RPT_LINK_URL_CUT_OFF = "__I18N_RPT_LINK_URL_CUT_OFF";
        public const string I18N_RPT_PROFILE_PATH = "__I18N_RPT_PROFILE_PATH";
        public const string I18N_RPT_BRANDINGTEXT = "__I18N_RPT_BRANDINGTEXT";
        public const string I18N_RPT_LICENSETEXT = "__I18N_RPT_LICENSETEXT";
        /// <summary>
        /// This is a composite format string with two slots, for example
        /// string.Format(I18N_RULE_REPORT_COLUMN, "r1", "name") gives
        /// "i18n_rule_r1_report_column__name", with a double underscore before the second slot.
        /// </summary>
        public const string I18N_RULE_REPORT_COLUMN = "i18n_rule_{0}_report_column__{1}";
        /// <summary>
        /// This one has a single slot, for example "r1" gives "i18n_rule_r1_report".
        /// </summary>
        public const string I18N_RULE_REPORT_TITLE = "i18n_rule_{0}_report";

        /// <summary>
        /// This is a hex colour in #RRGGBB form, a light grey.
        /// </summary>
        public const string ReportColorNotCompleted = "#CCCCCC";
        /// <summary>
        /// The specified name of the base64-encoded logo file within the config folder.
        /// </summary>
        public const string Base64LogoName = "logo.sd7";
        /// <summary>
        /// The name of the folder, which contains the configuration part files (e.g. CSS stylesheets etc.)
        /// </summary>
        public const string ConfigStylesFolder = "Styles";
        /// <summary>
        /// The name of the folder, which contains the subreport files.
        /// </summary>
        public const string SubReportsFolder = "files";
        /// <summary>
        /// The prefix of subreport filenames within the main report (e.g. SubReport-1.xml)
        /// </summary>
        public const string SubReportFilePrefix = "SubReport-";
        // translation contexts
        public const string TranslationContextAutomator = "Automator";
        public const string TranslationContextEValidator = "EValidator";
        #region RegEx-Patterns
        /// <summary>
        /// The first alternative matches a whole {{...}} block, including nested blocks, through
        /// .NET balancing groups: each "{{" pushes a capture onto c and each "}}" pops one. Then
        /// (?(c)(?!)) fails if any remain open, so "{{x {{y}} z}}" matches in full. Single braces
        /// inside a block are not allowed because of [^{}]+. The second alternative matches
        /// "[mod_param:...]" or "[mod_param_lc:...]", and the lazy .*? stops at the first "]".
        /// </summary>
        public const string RegexOuterVariableModParamsReferences = @"\{\{(?>\{\{(?<c>)|[^{}]+|\}\}(?<-c>))*(?(c)(?!))\}\}|\[mod_param(_lc)?:.*?\]";

        /// <summary>
        /// These markers contain no regex metacharacters, so they match literally if used as
        /// patterns.
        /// </summary>
        public const string StyleMarkerStart = "<fx>";
        public const string StyleMarkerEnd = "</fx>";
        public const string StyleMarkerRaw = "raw=true";
        #endregion RegEx-Patterns

        /// <summary>
        /// ColumnElement is the tag name inside ColumnMarkerStart and ColumnMarkerEnd, and
        /// ColumnI18NAttribute is an attribute name on that element.
        /// </summary>
        public const string ColumnElement = "column";
        public const string ColumnI18NAttribute = "i18n";
        public const string ColumnMarkerStart = "<column>";
        public const string ColumnMarkerEnd = "</column>";

        /// <summary>
        /// The link element follows the same pattern, with href and target as its attribute names.
        /// </summary>
        public const string LinkElement = "link";
        public const string LinkMarkerStart = "<link>";
        public const string LinkMarkerEnd = "</link>";
        public const string HrefAttribute = "href";
        public const string TargetAttribute = "target";
    }
}
