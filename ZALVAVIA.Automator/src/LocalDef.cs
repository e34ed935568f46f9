/*
 * Holds string constants shared by the reporting code: localisation keys, element and attribute
 * names of the report XML and of an auxiliary XML, XPath expressions built from those names, and
 * XSLT stylesheet file names. Most XPath strings are composed by concatenating the element-name
 * constants, so renaming one element constant changes every path built from it. Several
 * expressions carry a {0} placeholder or come as BEGIN/END halves, and must be completed with a
 * value before they can be evaluated. The class has no access modifier, so it is internal and
 * visible only inside its own assembly.
 */
namespace ZALVAVIA.Automator
{
    class LocalDef
    {
        /// <summary>
        /// Version and encoding strings for an XML declaration, kept as plain text rather than as
        /// an Encoding object.
        /// </summary>
        public const string TXT_XML_VERSION = "1.0";
        public const string TXT_XML_ENCODING= "utf-8";
        // static inforamtion
        public const string I18N_TXT_UI_COPYRIGHT = "__I18N_REPORT_COPYRIGHT";
        public const string I18N_TXT_VALIDATOR_EXCEPTION = "__I18N_REPORT_EXCEPTION";
        public const string I18N_TXT_RPT_USER = "__I18N_REPORT_USER";
        public const string I18N_TXT_RPT_APPPATH = "__I18N_REPORT_APP_PATH";
        public const string I18N_TXT_RPT_PRECEDINGSEQS = "__I18N_REPORT_PRECEDINGSEQS";
        public const string I18N_TXT_RPT_REFERENCEDSEQS = "__I18N_REPORT_REFERENCEDSEQS";
        public const string I18N_TXT_RPT_MISSINGSEQS = "__I18N_REPORT_MISSINGSEQS";
        public const string I18N_TXT_RPT_RULE_REFERENCE = "__I18N_REPORT_RULE_REFERENCES";
        public const string I18N_TXT_REPORT_NAME_PREFIX = "__I18N_REPORT_REPORT_PREFIX";
        public const string I18N_TXT_REPORTSUMMARY_NAME_PREFIX = "__I18N_REPORT_REPORTSUMMARY_PREFIX";
        public const string I18N_TXT_RPT_PROFILE_IS_PROTECTED_ZALVAVIA = "__I18N_PROFILE_PROTECTED";
        public const string I18N_TXT_RPT_PROFILE_IS_PROTECTED_CUSTOMER = "__I18N_PROFILE_PROTECTED_CUSTOMER";
        public const string I18N_TXT_RPT_PROFILE_IS_NOT_PROTECTED = "__I18N_PROFILE_NOT_PROTECTED";


        // variables in xml files
        public const string I18N_RPT_TEXT_OK = "__I18N_RPT_TEXT_OK";
        public const string I18N_RPT_DATETIME = "__I18N_RPT_DATETIME";
        public const string I18N_RPT_DATETIME_UTC = "__I18N_RPT_DATETIME_UTC";
        public const string I18N_RPT_JOB_ID = "__I18N_RPT_JOB_ID";
        public const string I18N_RPT_USERNAME = "__I18N_RPT_USERNAME";
        public const string I18N_RPT_FULLPATH = "__I18N_RPT_FULLPATH";
        public const string I18N_RPT_PREVSEQS = "__I18N_RPT_PREVSEQS";
        public const string I18N_RPT_APPLICATION = "__I18N_RPT_APPLICATION";
        public const string I18N_RPT_SEQUENCE = "__I18N_RPT_SEQUENCE";
        public const string I18N_RPT_PROFILE = "__I18N_RPT_PROFILE";
        public const string I18N_RPT_PROFILE_PATH = "__I18N_RPT_PROFILE_PATH";
        public const string I18N_RPT_PROFILESTATUS = "__I18N_RPT_PROFILESTATUS";
        public const string I18N_RPT_WARNINGS = "__I18N_RPT_WARNINGS";
        public const string I18N_RPT_ERRORS = "__I18N_RPT_ERRORS";
        public const string I18N_RPT_RUNTIME = "__I18N_RPT_RUNTIME";
        public const string I18N_RPT_TOTAL_FILES = "__I18N_RPT_TOTAL_FILES";
        public const string I18N_RPT_TOTAL_FOLDERS = "__I18N_RPT_TOTAL_FOLDERS";
        public const string I18N_RPT_TOTAL_PDF_FILES = "__I18N_RPT_TOTAL_PDF_FILES";
        public const string I18N_RPT_TOTAL_PDF_PAGES = "__I18N_RPT_TOTAL_PDF_PAGES";
        public const string I18N_RPT_TOTAL_SIZE = "__I18N_RPT_TOTAL_SIZE";
        public const string I18N_RPT_HEADER_TITLE = "__I18N_RPT_HEADER_TITLE";
        public const string I18N_RPT_HEADER_DESCRIPTION = "__I18N_RPT_HEADER_DESCRIPTION";
        public const string I18N_RPT_PROGRAM_VERSION = "__I18N_RPT_PROGRAM_VERSION";
        public const string I18N_RPT_BRANDINGTEXT = "__I18N_RPT_BRANDINGTEXT";
        public const string I18N_RPT_LICENSETEXT = "__I18N_RPT_LICENSETEXT";
        public const string I18N_RPT_COPYRIGHT = "__I18N_RPT_COPYRIGHT";
        public const string I18N_RPT_APP_PATH = "__I18N_RPT_APP_PATH";
        public const string I18N_RPT_LINK_URL_CUT_OFF = "__I18N_RPT_LINK_URL_CUT_OFF";
        public const string I18N_RPT_LINK_URL_CUT_OFF_TEXT = "__I18N_RPT_LINK_URL_CUT_OFF_TEXT";
        public const string I18N_RPT_RESULTS = "__I18N_RPT_RESULTS";
        /// <summary>
        /// The value has an underscore between FOLD and ALL that the constant name lacks, so
        /// searching for the key text must use the value rather than the name.
        /// </summary>
        public const string I18N_RPT_FOLDALL = "__I18N_RPT_FOLD_ALL";
        public const string I18N_RPT_UNFOLDALL = "__I18N_RPT_UNFOLD_ALL";
        public const string I18N_RPT_TABLE_OF_CONTENT = "__I18N_RPT_TABLE_OF_CONTENT";
        public const string I18N_RPT_GENERAL_INFORMATION = "__I18N_RPT_GENERAL_INFORMATION";
        public const string I18N_RPT_STRUCTURED_OVERVIEW = "__I18N_RPT_STRUCTURED_OVERVIEW";
        public const string I18N_RPT_DETAILS = "__I18N_RPT_DETAILS";
        public const string I18N_RPT_ADDITIONAL_INFORMATION = "__I18N_RPT_ADDITIONAL_INFORMATION";
        public const string I18N_RPT_OVERVIEW_START = "__I18N_RPT_OVERVIEW_START";
        public const string I18N_RPT_OVERVIEW_END = "__I18N_RPT_OVERVIEW_END";
        public const string I18N_RPT_SKIPPED = "__I18N_RPT_SKIPPED";
        public const string I18N_RPT_APPENDIX = "__I18N_RPT_APPENDIX";
        /// <summary>
        /// These three values drop the TEXT part of their constant names: for example, the key for
        /// the passed result is __I18N_RPT_RESULT_PASSED.
        /// </summary>
        public const string I18N_RPT_RESULT_TEXT_PASSED = "__I18N_RPT_RESULT_PASSED";
        public const string I18N_RPT_RESULT_TEXT_WARNINGS = "__I18N_RPT_RESULT_WARNINGS";
        public const string I18N_RPT_RESULT_TEXT_FAILED = "__I18N_RPT_RESULT_FAILED";
        public const string I18N_RPT_STYLESHEET_MAIN = "__I18N_RPT_STYLESHEET_MAIN";

        public const string I18N_INITIAL_SEQUENCE = "__I18N_INITIAL_SEQUENCE";
        public const string I18N_ALTERNATIVE_ROOT = "__I18N_ALTERNATIVE_ROOT";

        public const string I18N_RPT_CLICK_HERE = "I18N_RPT_CLICK_HERE";
        public const string I18N_RPT_UNKNOWN_APP = "I18N_RPT_UNKNOWN_APP";
        public const string I18N_TXT_RPT_REPORTING_HTML_FAILED = "i18n_txt_rpt_reporting_html_failed";
        // elements in eValidatorXML.xml
        public const string RPT_ELEM_ROOT = "eValidatorReport";
        public const string RPT_ELEM_CONTEXT = "context";
        public const string RPT_ELEM_CONTEXT_BY_ITEM = RPT_ELEM_CONTEXT + "/" + RPT_XML_ITEM + "[@" + RPT_XML_I18N + "='{0}']";
        public const string RPT_XML_GROUP = "group"; // used for category
        public const string RPT_XML_CHECK = "check";
        public const string RPT_ELEM_DESCRIPTION = "description";
        public const string RPT_ELEM_HELPTEXT = "help";
        public const string RPT_ELEM_HELPTEXT_REFERENCES = "help_references";
        public const string RPT_ELEM_HELPTEXT_MORE = "help_more";
        public const string RPT_XML_RESULT = "result";
        public const string RPT_ELEM_RESULT_CODE = "resultcode";
        public const string RPT_ELEM_FINDINGS = "findings";
        public const string RPT_XML_FINDING = "finding";
        public const string RPT_ELEM_SUBJECT = "subject";
        public const string RPT_ELEM_DETAILS = "details";
        public const string RPT_XML_VISIBLE = "visible";
        public const string RPT_XML_SHOW_IN_SUMMARY = "show_in_summary";
        public const string RPT_XML_HEADER = "header";
        public const string RPT_XML_COLUMN = "column";
        public const string RPT_XML_NAME = "name";
        public const string RPT_XML_COUNT = "count";
        public const string RPT_XML_REPORTCOLOR = "reportcolor";
        public const string RPT_XML_REPORTCOLOR_TOPLEVEL = "reportcolor_toplevel";
        public const string RPT_XML_REPORT_RESULT_TEXT = "report_result_text";
        public const string RPT_XML_REPORT_RESULT_OK = "report_result_ok";
        public const string RPT_XML_REPORT_RESULT_OK_COLOR = "report_result_ok_color";

        /// <summary>
        /// level is an attribute of severity elements, as RPT_XPATH_RESULTS_BY_LEVEL shows, while
        /// severity itself is an element under results.
        /// </summary>
        public const string RPT_XML_LEVEL = "level";
        public const string RPT_XML_SEVERITY = "severity";
        // old name "result_stats"
        public const string RPT_XML_RESULTS = "results";
        public const string RPT_XML_I18N = "i18n";
        /// <summary>
        /// //group/check matches every check that is a direct child of a group, at any depth of the
        /// document.
        /// </summary>
        public const string RPT_XPATH_GROUP_CHECK = "//" + RPT_XML_GROUP + "/" + RPT_XML_CHECK;
        public const string RPT_XML_ITEM_ID = "id";
        public const string RPT_XML_ITEM_REFID = "refid";
        public const string RPT_XML_ITEM = "item";
        public const string RPT_XML_SUMMARY = "summary";

        /// <summary>
        /// This alias has the same value as RPT_XML_ITEM, so both names refer to the same item
        /// element.
        /// </summary>
        public const string RPT_ELEM_ITEM = RPT_XML_ITEM;
        public const string RPT_ELEM_LINK = "link";
        public const string RPT_ELEM_INFO_LINK = "infolink";
        public const string RPT_ELEM_TOTAL_PDF_SEQ = "totalpdfseq";
        // old name "checkid"
        public const string TXT_RPT_ELEM_CHECKID = RPT_XML_ITEM_ID;
        // old name "groupid"
        public const string TXT_RPT_ELEM_GROUPID = RPT_XML_ITEM_ID;
        /// <summary>
        /// These are the element names of the changed-settings block, each paired with an i18n key
        /// constant that has a matching name.
        /// </summary>
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS = "changedsettings";
        public const string TXT_RPT_ELEM_CHANGED_SETTINGS_I18N = "i18n_txt_rpt_elem_changed_settings";
        public const string TXT_RPT_ELEM_CHANGED_SETTING = "changedsetting";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME = "changedsetting_name";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_NAME_I18N = "i18_txt_rpt_elem_changed_setting_name";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW = "changedsetting_value_new";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_NEW_I18N = "i18n_txt_rpt_elem_changed_setting_value_new";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD = "changedsetting_value_old";
        public const string TXT_RPT_ELEM_CHANGED_SETTING_VALUE_OLD_I18N = "i18n_txt_rpt_elem_changed_setting_value_old";

        // elements in referenced-virtual-file "ElementAttributes.RPT_ELEM_AUX_XML
        public const string TXT_RPTAUX_ELEM_ROOT = "auxrpt";
        public const string TXT_RPTAUX_ATTR_TYPE = "type";
        public const string TXT_RPTAUX_ATTR_TITLE = "title";
        public const string TXT_RPTAUX_ELEM_FILE = "file";
        public const string TXT_RPTAUX_ELEM_PAGE = "page";
        public const string TXT_RPTAUX_ELEM_TARGET = "target";
        /// <summary>
        /// The auxiliary format reuses the main report's link, finding and subject tag names, so
        /// changing those constants changes both formats at once.
        /// </summary>
        public const string TXT_RPTAUX_ELEM_LINK = RPT_ELEM_LINK;
        public const string TXT_RPTAUX_ELEM_FINDING = RPT_XML_FINDING;
        public const string TXT_RPTAUX_ELEM_SUBJECT = RPT_ELEM_SUBJECT;
        public const string TXT_RPTAUX_ELEM_PDFVERSION = "version";
        /// <summary>
        /// A subject that has any infoonly child is left out by TXT_RPT_PATH_WARNINGS and
        /// TXT_RPT_PATH_ERRORS through their count(infoonly)=0 test.
        /// </summary>
        public const string TXT_RPT_ELEM_INFO_ONLY = "infoonly";
        public const string RPT_XPATH_RESULTS_BY_LEVEL = RPT_XML_RESULTS + "/" + RPT_XML_SEVERITY + "[@" + RPT_XML_LEVEL + "='{0}']";
        /// <summary>
        /// These paths start with the root element's name and have no leading slash, so they match
        /// only when evaluated from the document node. The second one extends the first by
        /// severity.
        /// </summary>
        public const string RPT_XPATH_RESULTS_TOPLEVEL = RPT_ELEM_ROOT + "/" + RPT_XML_RESULTS;
        public const string RPT_XPATH_RESULTS_SEVERITY_TOPLEVEL = RPT_ELEM_ROOT + "/" + RPT_XML_RESULTS + "/" + RPT_XML_SEVERITY;
        // update findings count
        public const string RPT_XPATH_FINDINGS_COUNT = RPT_ELEM_FINDINGS + "/" + RPT_XML_COUNT;
        // update group results
        public const string RPT_XPATH_EVALIDATOR_GROUPS = RPT_ELEM_ROOT + "/" + RPT_XML_GROUP;
        /// <summary>
        /// This selects the severity elements of every group's results under the root, not the
        /// report-wide results that RPT_XPATH_RESULTS_SEVERITY_TOPLEVEL addresses.
        /// </summary>
        public const string RPT_XPATH_EVALIDATOR_GROUP_RESULTS = RPT_ELEM_ROOT + "/" + RPT_XML_GROUP + "/" + RPT_XML_RESULTS + "/" + RPT_XML_SEVERITY;
        /// <summary>
        /// This matches any element whose show_in_summary is exactly true or yes. Under XPath 1.0,
        /// comparing a missing attribute with != is false, so an element without a visible
        /// attribute is not matched at all. The comparisons are case-sensitive, so True does not
        /// count.
        /// </summary>
        public const string RPT_XPATH_SUMMARY_ITEMS = "//*[(@" + RPT_XML_SHOW_IN_SUMMARY + "='true' or @" + RPT_XML_SHOW_IN_SUMMARY + "='yes') " +
            "and @" + RPT_XML_VISIBLE + "!='false' " + "and @" + RPT_XML_VISIBLE + "!='no']";
        public const string RPT_XPATH_SUBJECT_DETAILS = RPT_ELEM_SUBJECT + "/" + RPT_ELEM_DETAILS;
        /// <summary>
        /// This is the union of the finding and link elements under subjects with no infoonly
        /// child, in checks whose result text is exactly Warning. The path is absolute, so it works
        /// from any context node in the same document.
        /// </summary>
        public const string TXT_RPT_PATH_WARNINGS = "(/" + RPT_ELEM_ROOT + "/" + RPT_XML_GROUP + "/" + RPT_XML_CHECK + "[" +
                RPT_XML_RESULT + "='Warning']/" + RPT_ELEM_FINDINGS + "/" + RPT_ELEM_SUBJECT + "[count(" + TXT_RPT_ELEM_INFO_ONLY + ")=0]/" + RPT_XML_FINDING +
            ")|(/" + RPT_ELEM_ROOT + "/" + RPT_XML_GROUP + "/" + RPT_XML_CHECK + "[" + RPT_XML_RESULT + "='Warning']/" + RPT_ELEM_FINDINGS + "/" + RPT_ELEM_SUBJECT +
                "[count(" + TXT_RPT_ELEM_INFO_ONLY + ")=0]/" + RPT_ELEM_LINK + ")";
        /// <summary>
        /// This matches the warnings path, but selects checks whose result text is exactly Error.
        /// </summary>
        public const string TXT_RPT_PATH_ERRORS = "(/" + RPT_ELEM_ROOT + "/" + RPT_XML_GROUP + "/" + RPT_XML_CHECK + "[" + RPT_XML_RESULT + "='Error']/" +
                RPT_ELEM_FINDINGS + "/" + RPT_ELEM_SUBJECT + "[count(" + TXT_RPT_ELEM_INFO_ONLY + ")=0]/" + RPT_XML_FINDING + ")|" +
                "(/" + RPT_ELEM_ROOT + "/" + RPT_XML_GROUP + "/" + RPT_XML_CHECK + "[" + RPT_XML_RESULT + "='Error']/" + RPT_ELEM_FINDINGS + "/" + RPT_ELEM_SUBJECT +
                "[count(" + TXT_RPT_ELEM_INFO_ONLY + ")=0]/" + RPT_ELEM_LINK + ")";
        /// <summary>
        /// The BEGIN/END halves wrap a value in single-quoted XPath literals and are chained in
        /// order. For example, sets A, checks B and subjects C give
        /// group[name='A']/check[description='B']/findings/subject[details='C']. A value containing
        /// a single quote would end its literal early.
        /// </summary>
        public const string TXT_RPT_XPATH_CAT_NAME_BEGIN = RPT_XML_GROUP + "[" + RPT_XML_NAME + "='";
        public const string TXT_RPT_XPATH_CAT_NAME_END = "']";
        public const string TXT_RPT_XPATH_CHECK_DESC_BEGIN = "/" + RPT_XML_CHECK + "[" + RPT_ELEM_DESCRIPTION + "='";
        public const string TXT_RPT_XPATH_CHECK_DESC_END = "']";
        public const string TXT_RPT_XPATH_FINDINGS = "/" + RPT_ELEM_FINDINGS;
        public const string TXT_RPT_XPATH_SUBJECT = "/" + RPT_ELEM_SUBJECT;
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_BEGIN = "[" + RPT_ELEM_DETAILS + "='";
        public const string TXT_RPT_XPATH_SUBJECT_DETAILS_END = "']";
        /// <summary>
        /// This resolves to //subject/details and matches details under any subject in the
        /// auxiliary document.
        /// </summary>
        public const string TXT_RPT_AUX_XPATH_SUBJECT = "//" + RPT_XPATH_SUBJECT_DETAILS;
        public const string I18N_RPT_NOT_APPLICABLE = "i18n_rpt_not_applicable";
        public const string I18N_RPT_BASELINE_IMPACT = "i18n_rpt_baseline_impact";
        public const string I18N_RPT_BASELINE_OPTIMIZATION = "i18n_rpt_baseline_optimization";
        public const string FILE_STYLESHEET_MAIN = "eValidator5MainReport.xslt";
        public const string FILE_STYLESHEET_SUMMARY = "eValidator5SummaryReport.xslt";
        public const string FILE_STYLESHEET_AUX = "eValidatorAux.xslt";
        public const string FILE_STYLESHEET_PROFILEREPORT = "ProfileReport.xslt";
        public const string FILE_STYLESHEET_AUX_XML_VALIDATION = "eValidatorAux2.xslt";

        /// <summary>
        /// Here the id is quoted with double quotes, unlike TXT_XPATH_RPT_GROUP. For example, C1
        /// gives //check[id="C1"]/findings/subject/details, so an id containing a double quote
        /// would break the literal.
        /// </summary>
        public const string TXT_XPATH_RPT_SUBJECT2 = "//" + RPT_XML_CHECK + "[" + RPT_XML_ITEM_ID + "=\"{0}\"]/" +
                RPT_ELEM_FINDINGS + "/" + RPT_XPATH_SUBJECT_DETAILS;
        public const string TXT_XPATH_RPT_FINDINGS = "//" + RPT_XML_CHECK + "[" + RPT_XML_ITEM_ID + "=\"{0}\"]/" + RPT_ELEM_FINDINGS;
        public const string TXT_XPATH_RPT_CHECK = "//" + RPT_XML_CHECK + "[" + RPT_XML_ITEM_ID + "=\"{0}\"]";
        /// <summary>
        /// This is relative and single-quoted: G1 gives group[id='G1'], which only matches groups
        /// that are direct children of the context node.
        /// </summary>
        public const string TXT_XPATH_RPT_GROUP = RPT_XML_GROUP + "[" + RPT_XML_ITEM_ID + "='{0}']";
        /// <summary>
        /// This selects License elements anywhere whose assemblyName attribute equals the
        /// substituted value.
        /// </summary>
        public const string TXT_LICENSE_XPATH_ASSEMBLYNAME = @"//License[@assemblyName='{0}']";

        /// <summary>
        /// These match errors and warnings elements under any context element, so a document with
        /// several context elements yields several nodes.
        /// </summary>
        public const string TXT_XPATH_ERRORS_TOTAL = "//" + RPT_ELEM_CONTEXT + "/" + "errors";
        public const string TXT_XPATH_WARNINGS_TOTAL = "//" + RPT_ELEM_CONTEXT + "/" + "warnings";
    }
}
