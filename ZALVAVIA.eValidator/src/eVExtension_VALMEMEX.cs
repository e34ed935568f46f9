/*
 * Provides eCTD 4.0 workflow actions that the host finds through MEF exports: two checks on a
 * submission XML (referenced files exist, SHA-256 checksums match) and two actions that set or
 * delete application scope in a submission cache. Initialize must run before the others. It
 * rebuilds the Extension helper on every call, but creates the CV mapping manager, the cache
 * configuration and a local or database cache only while no cache exists yet. Each action reads
 * its parameters through Extension, then reports problems as findings or through HandleError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.XPath;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.docuBridge;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Globals.XML;
using ZALVAVIA.Automator.Models;
using ZALVAVIA.eValidator.SubmissionCache;
using ZALVAVIA.eValidator.SubmissionCache.Models;
using Common.Logging;
using Config = ZALVAVIA.Automator.Globals.Config;

namespace ZALVAVIA.eValidator
{
    /// <summary>
    /// Defines the <see cref="eVExtension_VALMEMEX" />.
    /// </summary>
    public partial class eVExtension_VALMEMEX
    {
        #region Imports

        /// <summary>
        /// Defines the _myCC.
        /// </summary>
        [Import]
        private CompositionContainer _myCC;

        /// <summary>
        /// Defines the _profileData.
        /// </summary>
        [Import]
        private IProfileData _profileData;

        /// <summary>
        /// Defines the _runtimeData.
        /// </summary>
        [Import]
        private IWorkflowRuntimeData _runtimeData;

        /// <summary>
        /// Defines the _licenseData.
        /// </summary>
        [Import]
        private ILicenseData _licenseData;

        #endregion Imports

        #region Objects

        /// <summary>
        /// Defines the logger.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<eVExtension_VALMEMEX>());

        /// <summary>
        /// Lazy creation defers the LogManager lookup until the first log call and shares the one
        /// logger across all instances.
        /// </summary>
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Defines the Extension.
        /// </summary>
        private Extension Extension;

        /// <summary>
        /// Stays null until Initialize creates a cache; it also stays null if the database cache
        /// could not be built, and the next Initialize call then tries again.
        /// </summary>
        private ISubmissionCache _submissionCache;
        /// <summary>
        /// Built once from DTD/eCTD4_settings.xml under r_config_path; gives region settings and
        /// application identifiers to SetApplicationScope and DeleteSelectedApplicationSequences.
        /// </summary>
        private ISubmissionCacheConfiguration _submissionCacheConfiguration;
        /// <summary>
        /// Filled from the cv_folder_paths parameter at the end of SetApplicationScope.
        /// </summary>
        private CvMappingManager _cvMappingManager;
        /// <summary>
        /// Only assigned when the database cache is chosen and no connection string settings were
        /// supplied in the workflow variables.
        /// </summary>
        private Connector _connector;

        #endregion Objects

        #region Constants

        /// <summary>
        /// Defines the CATEGORY.
        /// </summary>
        private const string CATEGORY = "VALMEMEX (eCTD 4.0)";

        /// <summary>
        /// Defines the SUBJECT.
        /// </summary>
        private const string SUBJECT = "General";

        /// <summary>
        /// Defines the SUBJECT FDA.
        /// </summary>
        private const string SUBJECT_FDA = "FDA";

        /// <summary>
        /// Defines the LIC_KEY_ECTD.
        /// </summary>
        private const string LIC_KEY_ECTD = "eCTD";

        /// <summary>
        /// Defines the LEAF_REFERENCE_OID.
        /// </summary>
        private const string LEAF_REFERENCE_OID = "2.16.840.1.113883.3.989.2.2.1.13.1";

        /// <summary>
        /// Accepted values of the r_submission_cache variable, compared case-insensitively in
        /// Initialize; "local" is also the default when the variable is unset.
        /// </summary>
        public const string SUBMISSION_CACHE_TYPE_LOCAL = "local";
        public const string SUBMISSION_CACHE_TYPE_DATABASE = "database";
        /// <summary>
        /// Selects the database cache like "database" but also passes resetApplication = true to
        /// its constructor.
        /// </summary>
        public const string SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION = "database_reset_application";
        public const string R_SUBMISSION_CACHE = "r_submission_cache";

        /// <summary>
        /// Variable that picks where SetApplicationScope gets its list of valid sequences; "all"
        /// (the default) skips the lookup and passes a null sequence map to the cache.
        /// </summary>
        public const string R_SUBMISSION_CACHE_SEQUENCES = "r_submission_cache_sequences";
        public const string SUBMISSION_CACHE_SEQUENCES_ALL = "all";
        public const string SUBMISSION_CACHE_SEQUENCES_IMPORTED = "imported";
        public const string SUBMISSION_CACHE_SEQUENCES_FILE = "file";
        public const string SUBMISSION_CACHE_SEQUENCES_ENDPOINT = "endpoint";

        /// <summary>
        /// If this variable holds ConnectionStringSettings, Initialize uses them directly instead
        /// of creating a docuBridge Connector.
        /// </summary>
        public const string R_SUBMISSION_CACHE_DB_CONNECTION_STRING_SETTINGS =
            "r_submission_cache_db_connection_string_settings";

        public const string R_APPLICATION_SEQUENCES_REPOSITORY_ENDPOINT =
            "r_application_sequences_repository_endpoint";

        /// <summary>
        /// Status values for a context-of-use entry; none of them is read in the code shown here.
        /// </summary>
        public const string COU_STATUS_SUSPENDED = "suspended";
        public const string COU_STATUS_ACTIVE = "active";
        public const string COU_STATUS_OBSOLETE = "obsolete";

        public const string CONTEXT_OF_USE = "Context of Use";

        /// <summary>
        /// Same text as CONTEXT_OF_USE, so either constant can be used where this label is
        /// expected.
        /// </summary>
        public const string LEAF = CONTEXT_OF_USE;

        /// <summary>
        /// Names of the attributes written on a context-of-use leaf element.
        /// </summary>
        public const string COU_LEAF_XML_ID = "id";
        public const string COU_LEAF_XML_TYPE = "type";
        public const string COU_LEAF_XML_STATUS = "status";
        public const string COU_LEAF_XML_CAUSED_BY_ID = "causedById";
        public const string COU_LEAF_XML_CAUSED_IN_SEQUENCE = "causedInSequence";

        #region Parameters

        /// <summary>
        /// Parameter keys read by the exported actions; each key must match the name used in the
        /// workflow definition and the Parameters list of the export attribute.
        /// </summary>
        public const string P_SAVE_SUCCESS_TO = "save_success_to";
        public const string P_SAVE_ERROR_TO = "save_error_to";
        public const string P_REPORT_ERROR = "report_error";
        public const string P_SAVE_RESULT_TO = "save_result_to";
        public const string P_XML_FILE = "xml_file";
        public const string P_XPATH = "xpath";
        public const string P_XPATH_DOCUMENT = "xpath_document";
        public const string P_XPATH_FILE_REF = "xpath_document_file_ref";
        public const string P_XPATH_CHECKSUM = "xpath_checksum";
        public const string P_XPATH_TITLE = "xpath_title";
        public const string P_XPATH_ID = "xpath_id";
        public const string P_XPATH_FOR_PROGRESS = "xpath_for_progress_info";
        public const string P_BACKBONE_KEY = "backbone_key";
        public const string P_PARSE_DTD = "parse_dtd";
        public const string P_CUSTOM_RELATION = "custom_relation";
        public const string P_REGION = "region";
        public const string P_APPLICATION_TYPE = "application_type";
        public const string P_APPLICATION_NUMBER = "application_number";
        public const string P_APPLICATION_ROOT_ID = "application_root_id";
        public const string P_SUBMISSION_ROOT_ID = "submission_root_id";
        public const string P_SEQUENCES = "sequences";
        public const string P_USE_LOWERCASE = "use_lowercase";
        public const string P_FILE_TYPES = "file_types";
        public const string P_ADD_COU_ID = "add_cou_id";
        public const string P_INDENT_RESULT = "indent_result";
        public const string P_INCLUDE_FOLLOWING_SEQUENCES = "include_following_sequences";
        public const string P_CHECK_LEGACY_REFERENCES = "check_legacy_references";
        public const string P_REPORT_DIFFERENT_DISPLAY_NAME = "report_different_display_name";
        public const string P_REPORT_SAME_DISPLAY_NAME = "report_same_display_name";
        public const string P_USE_GLOBAL_SCOPE = "use_global_scope";
        public const string P_MOCK_VALID_SEQUENCES_XML = "mock_valid_sequences_xml";
        public const string P_IGNORE_IMPORT_ATTRIBUTE = "ignore_import_attribute";
        public const string P_CV_FOLDER_PATHS = "cv_folder_paths";
        public const string P_SKIP_CV_XML_CREATION = "skip_cv_xml_creation";
        public const string P_IS_STAGING_CONTEXT = "is_staging_context";
        public const string P_DOCUMENT_ID = "document_id";
        public const string P_REFERENCED_APPLICATION = "referenced_application";
        public const string P_IGNORE_POSSIBLE_UPDATES = "ignore_possible_updates";
        public const string P_COMPARE_WITH = "compare_with";
        public const string P_ONLY_REPLACED_DELETED = "only_replaced_deleted";
        public const string P_ID = "id";
        public const string P_USE_DISPLAY_NAME_AS_IDENTIFIER = "use_display_name_as_identifier";
        public const string P_OVERWRITE_SEQUENCE_BASED_ON = "ovewrite_sequence_based_on";
        public const string P_USE_CV_OIDS = "use_cv_oids";
        public const string P_CODE_SYSTEM = "code_system";
        public const string P_CODE = "code";

        /// <summary>
        /// These keys are private but still appear in the exported Parameters lists, where they
        /// feed the findings help lookup.
        /// </summary>
        private const string P_DATABASE_SUBJECT_CODE = "database_subject_code";
        private const string P_DATABASE_ITEM_ID = "database_item_id";
        private const string P_DATABASE_ITEM_TYPE = "database_item_type";
        private const string P_XPATH_ITEM_REFERENCE = "xpath_item_reference";
        private const string P_XPATH_ITEM_DEFINITION = "xpath_item_definition";
        private const string P_XPATH_DOCUMENT_DEFINITION = "xpath_document_definition";
        /// <summary>
        /// Name of an XML file of context-of-use codes with keywords; it is not read in the code
        /// shown here.
        /// </summary>
        private const string COU_CODES_WITH_KEYWORDS_XML = "cou-codes-with-keywords.xml";

        #endregion Parameters

        #endregion Constants

        #region Initialize

        /// <summary>
        /// The Initialize.
        /// </summary>
        /// <param name="context">The context<see cref="string"/>.</param>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "", Category = CATEGORY, Subject = SUBJECT, Check = "", Parameters = "", LicKey = LIC_KEY_ECTD)]
        public void Initialize(string context = null)
        {
            // Clears the static, process-wide list of combined sequence folders, so folders
            // gathered in an earlier run do not carry over into this one.
            if (ZALVAVIA.Automator.Globals.Extension.ApplicationSequenceFoldersCombined != null)
            {
                ZALVAVIA.Automator.Globals.Extension.ApplicationSequenceFoldersCombined.Clear();
            }

            // Recreated on every call so parameter and variable lookups use the profile and
            // runtime data imported for the current run.
            Extension = new Extension(_profileData, _runtimeData);

            // Once a cache exists the rest is skipped, so the configuration, CV mapping manager
            // and cache type are fixed for the life of this instance.
            if (_submissionCache != null)
            {
                return;
            }

            _cvMappingManager = new CvMappingManager();

            // Throws if r_config_path is unset, because Path.Combine rejects a null segment; that
            // exception leaves Initialize.
            _submissionCacheConfiguration = new SubmissionCacheConfiguration(Path.Combine(Extension.GetVariable<string>("r_config_path"), "DTD", "eCTD4_settings.xml"));

            // Case-insensitive match against the three type constants; for example "Database"
            // selects the database cache.
            var cacheType = Extension.GetVariable<string>(R_SUBMISSION_CACHE, SUBMISSION_CACHE_TYPE_LOCAL);

            // The local cache needs only the configuration; it has no connection step that can
            // fail here.
            if (cacheType.Equals(SUBMISSION_CACHE_TYPE_LOCAL, StringComparison.InvariantCultureIgnoreCase))
            {
                _submissionCache = new LocalSubmissionCache(_submissionCacheConfiguration);
            }
            else if (cacheType.Equals(SUBMISSION_CACHE_TYPE_DATABASE, StringComparison.InvariantCultureIgnoreCase) ||
                     cacheType.Equals(SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION, StringComparison.InvariantCultureIgnoreCase))
            {
                // Both database types share one branch and differ only in this flag.
                var resetApplication = cacheType.Equals(SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION, StringComparison.InvariantCultureIgnoreCase);

                try
                {
                    // A null default means a missing variable falls through to building a
                    // connection through docuBridge.
                    var connectionString = Extension.GetVariable<ConnectionStringSettings>(R_SUBMISSION_CACHE_DB_CONNECTION_STRING_SETTINGS, null);

                    if (connectionString == null)
                    {
                        // The connector version comes from the profile, then from the app setting,
                        // then from "22.2". The plugin folder is two levels above this assembly,
                        // under WorkflowExtensions/docuBridge.
                        _connector = new Connector(_profileData.Get("p_docubridge_connector_version", Config.GetAppSetting("jobhandler_svc_docubridge_connector_version", "22.2")), Misc.IsAutomatorContext(), Path.Combine(Path.GetDirectoryName(typeof(eVExtension_VALMEMEX).Assembly.Location), "..", "..", "WorkflowExtensions", "docuBridge"));
                        // The result replaces the null settings and is passed to the database
                        // cache below.
                        connectionString = GetDbConnection();
                    }

                    // A failure in any step of this try block is caught below and leaves
                    // _submissionCache null.
                    _submissionCache = new DatabaseSubmissionCache(connectionString, resetApplication, _submissionCacheConfiguration);
                }
                catch (Exception exception)
                {
                    // The error is only logged. Later actions then fail when they reach the null
                    // cache, and SetApplicationScope reports that through HandleError.
                    Logger.Error("Error connecting to docuBridge (service mode).", exception);
                }
            }
            else
            {
                // An unknown type is only logged and no cache is created; SetApplicationScope then
                // fails at its first direct use of the cache.
                Logger.Error($"Unknown submission cache type '{cacheType}'");
            }
        }

        #endregion Initialize

        #region eCTD

        /// <summary>
        /// The CheckFileExistence_VALMEMEX.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{6D733804-E099-4CDF-A7C4-894DECAEB9D4}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Check if referenced documents exist",
            Parameters = P_XML_FILE + "," +
            P_XPATH_DOCUMENT + "," +
            P_XPATH_FILE_REF + "," +
            P_XPATH_TITLE + "," +
            P_XPATH_ID + "," +
            P_XPATH_FOR_PROGRESS + "," +
            "findings_helper" + "," +
            P_PARSE_DTD + "," +
            P_DATABASE_SUBJECT_CODE + "," +
            P_DATABASE_ITEM_ID + "," +
            P_DATABASE_ITEM_TYPE,
            LicKey = LIC_KEY_ECTD)]
        public void CheckFileExistence_VALMEMEX(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // Picks which of the rule's implementations supplies the action parameters; modParams
            // can override those values during resolution.
            var index = Extension.GetActionParamsIndex(rule, modParams);
            var aparams = rule.Implementations[index].ActionParameters;

            // No default is given, so the file may be empty here and is resolved below from a
            // backbone key or a file.
            var fullFilename = Extension.GetParamResolved(P_XML_FILE, aparams, modParams, false);
            var xpath = Extension.GetParamResolved(P_XPATH_DOCUMENT, aparams, modParams, false, "");
            var xpath_docfile = Extension.GetParamResolved(P_XPATH_FILE_REF, aparams, modParams, false, "");
            var xpath_title = Extension.GetParamResolved(P_XPATH_TITLE, aparams, modParams, false, "");
            var xpath_id = Extension.GetParamResolved(P_XPATH_ID, aparams, modParams, false, "");
            // Text for each progress step; it defaults to the title value under the jp prefix,
            // which the namespace manager must define.
            var xpath_for_progress = Extension.GetParamResolved(P_XPATH_FOR_PROGRESS, aparams, modParams, false, "jp:title/@value");
            var findingsHelper = Extension.GetParamResolved("findings_helper", aparams, modParams, false, "").Trim();
            // Controls DTD parsing both when the document is loaded and when its namespace manager
            // is built.
            var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, aparams, modParams, false));

            var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, aparams, modParams, false, "");
            var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, aparams, modParams, false, "");
            var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, aparams, modParams, false, "");

            // INITIAL CHECKS
            fullFilename = Extension.GetIndexFileFromBackboneKeyOrFile(rule, index, fullFilename);
            // An empty result means GetIndexFileFromBackboneKeyOrFile has already reported the
            // problem, so nothing more is reported here.
            if (string.IsNullOrEmpty(fullFilename))
            {
                return; // invalid file handled in GetIndexFileFromBackboneKeyOrFile
            }

            // LOAD FILE
            var doc = Extension.GetXmlDocument(fullFilename, parseDTD, rule);
            var nsmgr = Extension.GetXmlNameSpaceManager(fullFilename, parseDTD);
            // A null namespace manager is taken as the sign that the file could not be loaded, so
            // the loaded document is not used.
            if (nsmgr == null)
            {
                Extension.Finding(rule, index, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, fullFilename);
                return;
            }
            // Keeps the directory part including the trailing backslash, e.g.
            // "C:\apps\A1\0001\index.xml" gives "C:\apps\A1\0001\". If the path has no backslash,
            // LastIndexOf returns -1 and the scope is "".
            var docscope = fullFilename.Substring(0, fullFilename.LastIndexOf("\\") + 1);

            // ITERATE THROUGH ALL DOCS
            foreach (XmlNode doc_node in doc.SelectNodes(xpath, nsmgr))
            {
                // PROGRESS BASED ON DOCUMENT ID
                rule.ReportProgress(XmlHelper.GetXmlValue(doc_node, xpath_for_progress, nsmgr));

                // Document hrefs are resolved against the scope of the index file, not against the
                // working directory.
                var docfile = XmlHelper.GetXmlValue(doc_node, xpath_docfile, nsmgr);
                var doctitle = XmlHelper.GetXmlValue(doc_node, xpath_title, nsmgr);

                // Nodes without a file reference are skipped and produce no finding.
                if (string.IsNullOrEmpty(docfile))
                {
                    continue; // valid for DTD 3.2 characters
                }

                var docfilepath = Extension.BuildFullPath(docscope, docfile);

                // Only missing files go on to the findings step below.
                if (Extension.FileExists(docfilepath))
                {
                    continue;
                }

                var nav = doc_node.CreateNavigator();

                // Builds the finding's help text and search properties from the node; the "title:
                // file" text is passed as the fallback label.
                var propertiesToSearch = Extension.GetFindingsHelpInfo(nav, nsmgr, findingsHelper, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsHelpInfo, false, $"{doctitle}: {docfile}");

                // The location is reported relative to the application by removing r_app_path from
                // the index file path.
                Extension.Finding(rule, index,
                    findingsHelpInfo,
                    fullFilename.Replace(Extension.GetVariable<string>("r_app_path"), ""),
                    false,
                    new[] { propertiesToSearch });
            }
        }

        /// <summary>
        /// The ChecksumValue_SingleFile.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{ACADFD5F-1455-43A9-B933-5E86FABEF6A8}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Checksum for content files (single Xml file)",
            Parameters = P_XML_FILE + "," +
            P_XPATH_DOCUMENT + "," +
            P_XPATH_FILE_REF + "," +
            P_XPATH_CHECKSUM + "," +
            P_XPATH_TITLE + "," +
            "findings_helper" + "," +
            P_PARSE_DTD + "," +
            P_DATABASE_SUBJECT_CODE + "," +
            P_DATABASE_ITEM_ID + "," +
            P_DATABASE_ITEM_TYPE,
            LicKey = LIC_KEY_ECTD)]
        public void ChecksumValue_SingleFile(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            // The parameter set-up matches CheckFileExistence_VALMEMEX, with the checksum XPath in
            // place of the id and progress XPaths.
            var index = Extension.GetActionParamsIndex(rule, modParams);
            var aparams = rule.Implementations[index].ActionParameters;

            var fullFilename = Extension.GetParamResolved(P_XML_FILE, aparams, modParams, false);
            var xpath = Extension.GetParamResolved(P_XPATH_DOCUMENT, aparams, modParams, false, "");
            var xpath_docfile = Extension.GetParamResolved(P_XPATH_FILE_REF, aparams, modParams, false, "");
            var xpath_title = Extension.GetParamResolved(P_XPATH_TITLE, aparams, modParams, false, "");
            var xpath_checksum = Extension.GetParamResolved(P_XPATH_CHECKSUM, aparams, modParams, false, "");
            var findingsHelper = Extension.GetParamResolved("findings_helper", aparams, modParams, false, "").Trim();
            var parseDTD = Misc.BoolFromString(Extension.GetParamResolved(P_PARSE_DTD, aparams, modParams, false));

            var databaseSubjectCode = Extension.GetParamResolved(P_DATABASE_SUBJECT_CODE, aparams, modParams, false, "");
            var databaseItemId = Extension.GetParamResolved(P_DATABASE_ITEM_ID, aparams, modParams, false, "");
            var databaseItemType = Extension.GetParamResolved(P_DATABASE_ITEM_TYPE, aparams, modParams, false, "");

            // GENERAL CHECKS
            fullFilename = Extension.GetIndexFileFromBackboneKeyOrFile(rule, index, fullFilename);
            // An empty result was already reported by GetIndexFileFromBackboneKeyOrFile.
            if (string.IsNullOrEmpty(fullFilename))
            {
                return; // invalid file handled in GetIndexFileFromBackboneKeyOrFile
            }

            // LOAD FILE
            var doc = Extension.GetXmlDocument(fullFilename, parseDTD, rule);
            var nsmgr = Extension.GetXmlNameSpaceManager(fullFilename, parseDTD);
            // A null namespace manager means the file did not load; one finding is raised and no
            // node is checked.
            if (nsmgr == null)
            {
                Extension.Finding(rule, index, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, fullFilename);
                return;
            }
            // Total used for progress. The counter i only moves when a referenced file is found,
            // so skipped nodes do not advance it.
            var iMax = doc.SelectNodes(xpath, nsmgr).Count;
            var i = 0;
            // ITERATE THROUGH ALL DOCS
            foreach (XmlNode doc_node in doc.SelectNodes(xpath, nsmgr))
            {
                // Checksum and file reference come from the first node matched by their XPaths;
                // the title uses GetXmlValue as in the existence check.
                var checksum = XmlHelper.ValueFromNode<string>(doc_node.SelectSingleNode(xpath_checksum, nsmgr));
                var docfile = XmlHelper.ValueFromNode<string>(doc_node.SelectSingleNode(xpath_docfile, nsmgr));
                var doctitle = XmlHelper.GetXmlValue(doc_node, xpath_title, nsmgr);

                // Nodes without a file reference are skipped before the checksum is examined.
                if (string.IsNullOrEmpty(docfile))
                {
                    continue; // valid for DTD 3.2 characters
                }

                // A missing checksum produces a finding and the node is not hashed.
                if (string.IsNullOrEmpty(checksum))
                {
                    var nav = doc_node.CreateNavigator();

                    var propertiesToSearch = Extension.GetFindingsHelpInfo(nav, nsmgr, findingsHelper, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsHelpInfo, false, $"{doctitle}: {docfile}");

                    Extension.Finding(rule, index, findingsHelpInfo,
                        propertiesToSearch, false, new[] { I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_missing_checksum") });
                    continue;
                }

                // The href's forward slashes are turned into backslashes and joined to the
                // directory of the index XML. If LocateFile returns null, no finding is raised
                // here.
                var localfile = Extension.LocateFile(Path.Combine(Path.GetDirectoryName(fullFilename), docfile.Replace("/", "\\")));
                if (localfile != null)
                {
                    // Progress shows the file name and the running count against iMax.
                    rule.ReportProgress(Path.GetFileName(localfile), i++, iMax);

                    // create checksum
                    var checksum_local = Misc.GetHashFromFile(localfile, new SHA256CryptoServiceProvider());

                    // Case-insensitive, so the same hash in upper or lower case still matches.
                    if (checksum_local.Equals(checksum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue; // all good
                    }

                    var nav = doc_node.CreateNavigator();

                    var propertiesToSearch = Extension.GetFindingsHelpInfo(nav, nsmgr, findingsHelper, databaseSubjectCode, databaseItemId, databaseItemType, out var findingsHelpInfo, false, $"{doctitle}: {docfile}");

                    Extension.Finding(rule, index,
                        findingsHelpInfo,
                        propertiesToSearch,
                        false,
                        new[] { $"{I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum")}{checksum_local} / {I18N.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum")}{checksum}" });
                }
            }
        }

        /// <summary>
        /// Sets up the application scope in the submission cache for one submission unit and loads
        /// the CV mappings. It can also limit the scope to sequences that a repository lists, that
        /// a file lists, or that a mock XML gives. It reports success or failure through the
        /// variables named in its parameters.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{8256EA22-32F7-466B-8D23-4895B96E782C}", Category = CATEGORY, Subject = SUBJECT,
            Check = "Set Application Scope",
            Parameters = P_XML_FILE + "," +
            P_REGION + "," +
            P_APPLICATION_NUMBER + "," +
            P_APPLICATION_TYPE + "," +
            P_APPLICATION_ROOT_ID + "," +
            P_SAVE_SUCCESS_TO + "," +
            P_SAVE_ERROR_TO + "," +
            P_REPORT_ERROR + "," +
            P_IGNORE_IMPORT_ATTRIBUTE + "," +
            P_SUBMISSION_ROOT_ID + "," +
            P_CV_FOLDER_PATHS + "," +
            P_SKIP_CV_XML_CREATION + "," +
            P_OVERWRITE_SEQUENCE_BASED_ON + "," +
            P_IS_STAGING_CONTEXT,
            LicKey = LIC_KEY_ECTD)]
        public void SetApplicationScope(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            var index = Extension.GetActionParamsIndex(activity, modParams);
            var aparams = activity.Implementations[index].ActionParameters;

            var fullFilename = Extension.GetParamResolved(P_XML_FILE, aparams, modParams, false, string.Empty);
            var region = Extension.GetParamResolved(P_REGION, aparams, modParams, false, string.Empty);
            var applicationNumber = Extension.GetParamResolved(P_APPLICATION_NUMBER, aparams, modParams, false, string.Empty);
            var applicationType = Extension.GetParamResolved(P_APPLICATION_TYPE, aparams, modParams, false, string.Empty);
            var applicationRootId = Extension.GetParamResolved(P_APPLICATION_ROOT_ID, aparams, modParams, false, string.Empty);
            var submissionRootId = Extension.GetParamResolved(P_SUBMISSION_ROOT_ID, aparams, modParams, false, string.Empty);
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, aparams, modParams, false, string.Empty);
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, aparams, modParams, false, string.Empty);
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, aparams, modParams, false, "false"));
            var mockValidSequencesXml = Extension.GetParamResolved(P_MOCK_VALID_SEQUENCES_XML, aparams, modParams, false, string.Empty);
            var ignoreImportAttribute = Misc.BoolFromString(Extension.GetParamResolved(P_IGNORE_IMPORT_ATTRIBUTE, aparams, modParams, false, "false"));
            var cvFolderPaths = Extension.GetParamResolved(P_CV_FOLDER_PATHS, aparams, modParams, false, string.Empty);
            var skipCvXmlCreation = Misc.BoolFromString(Extension.GetParamResolved(P_SKIP_CV_XML_CREATION, aparams, modParams, false, "false"));
            var collectingOverwriteSequenceBasedOn = Extension.GetParamResolved(P_OVERWRITE_SEQUENCE_BASED_ON, aparams, modParams, false, string.Empty);
            // Passed on unchanged as isStagingContextResolved below.
            var isStagingContext = Misc.BoolFromString(Extension.GetParamResolved(P_IS_STAGING_CONTEXT, aparams, modParams, false, "false"));

            // The success flag starts false and the error text empty, so an early return or a
            // thrown error never leaves values from an earlier run.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                Extension.SetVariable(saveSuccessTo, false);
            }

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                Extension.SetVariable(saveErrorTo, string.Empty);
            }

            if (string.IsNullOrEmpty(region))
            {
                // An empty region defaults to "US" before region settings are looked up.
                region = "US";
            }

            // Clears the previous unit before anything can fail, so an error below leaves no stale
            // submission unit in the cache. It is skipped if Initialize could not create a cache.
            _submissionCache?.ResetCurrentSubmissionUnit();

            var applicationPath = Extension.GetVariable("r_app_path", string.Empty);
            var alternativeRootApplicationPath = Extension.GetVariable("r_alternative_root_paths", string.Empty);
            // Parsed from a string variable whose default is "False".
            var enforceAlternativeRootApplication = Misc.BoolFromString(Extension.GetVariable("r_enforce_alt", bool.FalseString));

            var isStagingContextResolved = isStagingContext;

            // If the alternative root is a parent that holds a folder named like the application,
            // the scope points into that folder. For example, app path "D:\apps\APP1" and
            // alternative "E:\mirror" give "E:\mirror\APP1" when that folder exists.
            if (!string.IsNullOrEmpty(alternativeRootApplicationPath))
            {
                var applicationDirectory = new DirectoryInfo(applicationPath).Name;
                var alternativeDirectoryName = new DirectoryInfo(alternativeRootApplicationPath).Name;
                if (!alternativeDirectoryName.Equals(applicationDirectory) && Directory.Exists(Path.Combine(alternativeRootApplicationPath, applicationDirectory)))
                {
                    alternativeRootApplicationPath = Path.Combine(alternativeRootApplicationPath, applicationDirectory);
                }
            }

            // An empty submission root id becomes null before it reaches the cache and the
            // submission unit.
            submissionRootId = string.IsNullOrEmpty(submissionRootId) ? null : submissionRootId;

            try
            {
                // The unit is built from the region settings and the application parameters; an
                // ArgumentException from here onward gets the "not found" message below.
                var submissionUnit = new SubmissionUnit(_submissionCacheConfiguration.GetRegionSettings(region), applicationNumber, applicationType, applicationRootId, submissionRootId, null, fullFilename);

                var legacySubmissionIdRoot = _submissionCache.GetLegacySubmissionIdRoot(submissionUnit, submissionRootId);

                // "all" (the default) skips the sequence lookup. "imported", "file" and "endpoint"
                // each fetch a list, and a mock XML forces a lookup whatever the setting.
                var submissionCacheType = Extension.GetVariable(R_SUBMISSION_CACHE_SEQUENCES, SUBMISSION_CACHE_SEQUENCES_ALL);

                if ((submissionCacheType.Equals(SUBMISSION_CACHE_SEQUENCES_IMPORTED, StringComparison.InvariantCultureIgnoreCase)) || (submissionCacheType.Equals(SUBMISSION_CACHE_SEQUENCES_FILE, StringComparison.InvariantCultureIgnoreCase)) || (submissionCacheType.Equals(SUBMISSION_CACHE_SEQUENCES_ENDPOINT, StringComparison.InvariantCultureIgnoreCase)) || !string.IsNullOrEmpty(mockValidSequencesXml))
                {
                    Dictionary<int, string> imported_sequences;

                    try
                    {
                        XmlDocument xSequences = null;

                        // Mock XML takes precedence over any repository. If it does not parse, the
                        // document becomes null, which yields a null sequence map rather than an
                        // error.
                        if (!string.IsNullOrEmpty(mockValidSequencesXml))
                        {
                            try
                            {
                                xSequences = new XmlDocument();
                                xSequences.LoadXml(mockValidSequencesXml);
                            }
                            catch (Exception)
                            {
                                xSequences = null;
                            }
                        }
                        else
                        {
                            // If the cache cannot resolve a folder name, the document stays null
                            // and the map passed to the cache is null.
                            if (_submissionCache.GetApplicationTypeAndNumberFolderName(submissionUnit.Path, submissionUnit.IsPrimary, submissionUnit.ApplicationCode, submissionUnit.ApplicationIdExtension, out var folderName))
                            {
                                if (submissionCacheType.Equals(SUBMISSION_CACHE_SEQUENCES_FILE, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    try
                                    {
                                        // validSequences.xml is looked for in a sibling folder of
                                        // the application path, named by the resolved folder name.
                                        var parent = Directory.GetParent(applicationPath)?.FullName;
                                        if (!string.IsNullOrEmpty(parent))
                                        {
                                            var xSequencesFile = Path.Combine(parent, folderName, "validSequences.xml");

                                            // If the file is missing, the folder named by the
                                            // plain application identifier is tried next.
                                            if (!File.Exists(xSequencesFile))
                                            {
                                                // pattern in case the folder has not the extended application name (with application type, language, ... appended)
                                                xSequencesFile = Path.Combine(parent, _submissionCacheConfiguration.GetApplicationIdentifier(submissionUnit), "validSequences.xml");
                                            }

                                            xSequences = new XmlDocument();
                                            xSequences.Load(xSequencesFile);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // A load failure in file mode leaves a null document
                                        // instead of aborting, so the scope is set with a null
                                        // sequence map.
                                        xSequences = null;
                                    }
                                }
                                else if (submissionCacheType.Equals(SUBMISSION_CACHE_SEQUENCES_ENDPOINT, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // The endpoint is asked first for the resolved folder name,
                                    // then for the plain application identifier if the first call
                                    // returns null.
                                    xSequences = GetApplicationSequencesFromCustomRepository(folderName);

                                    if (xSequences == null)
                                    {
                                        xSequences = GetApplicationSequencesFromCustomRepository(_submissionCacheConfiguration.GetApplicationIdentifier(submissionUnit));
                                    }
                                }
                                else
                                {
                                    // "imported" uses the docuBridge repository; the using block
                                    // disposes the connection once the sequences are read.
                                    using (var docubridge = Connect())
                                    {
                                        xSequences = docubridge.GetApplicationSequencesFromRepository(folderName);
                                    }
                                }
                            }
                        }

                        // Unless ignore_import_attribute is true, only sequence elements marked
                        // import="Ok" count.
                        var addFilter = ignoreImportAttribute ? "" : "[@import='Ok']";

                        // Sequence text is parsed as an integer, so "0003" and "3" fall into one
                        // group and the first element wins. The value is its grouped_folder
                        // attribute: <sequence import="Ok" grouped_folder="g1">0003</sequence>
                        // gives {3: "g1"}. A null document gives a null map.
                        imported_sequences = xSequences?.SelectNodes("//sequence" + addFilter)
                            ?.Cast<XmlNode>()
                            .GroupBy(s => int.Parse(s.InnerText))
                            .Select(s => s.First())
                            .ToDictionary(s => int.Parse(s.InnerText),
                                s => s.Attributes?["grouped_folder"].Value);

                        // The message is built only when trace logging is on.
                        Logger.Trace(handler => handler($"Received sequences from submission repository: {xSequences?.OuterXml}"));
                    }
                    catch (Exception)
                    {
                        // Any failure while reading or parsing the sequences becomes this generic
                        // exception, which the outer catch reports.
                        throw new Exception("Could not get imported sequences from submission repository");
                    }

                    // The sequence map restricts the scope; in the branch below null is passed
                    // instead.
                    _submissionCache.SetApplicationScope(collectingOverwriteSequenceBasedOn, isStagingContextResolved, enforceAlternativeRootApplication, submissionUnit, applicationPath, alternativeRootApplicationPath, submissionRootId, legacySubmissionIdRoot, imported_sequences);
                }
                else
                {
                    _submissionCache.SetApplicationScope(collectingOverwriteSequenceBasedOn, isStagingContextResolved, enforceAlternativeRootApplication, submissionUnit, applicationPath, alternativeRootApplicationPath, submissionRootId, legacySubmissionIdRoot, null);
                }

                // This check runs after the cache scope has been set, so a missing CV path still
                // reports an error even though the scope is already in place.
                if (string.IsNullOrEmpty(cvFolderPaths))
                {
                    throw new Exception("No CV Folder Path given");
                }

                // Several CV folders are passed as one "|"-separated string.
                _cvMappingManager.InitializeCvMappingXml(cvFolderPaths.Split('|'), skipCvXmlCreation, false, Extension.GetVariable("r_report_path", string.Empty));
            }
            catch (Exception exception)
            {
                // ArgumentException gets the more specific text, which names the application
                // number, type and file; every other exception uses the generic text.
                var errorstring = I18N.L10N("i18n_txt_rpt_set_application_scope_error");

                if (exception is ArgumentException)
                {
                    errorstring = string.Format(I18N.L10N("i18n_txt_rpt_set_application_scope_not_found"), applicationNumber, applicationType, fullFilename);
                }

                // The early return keeps the success variable false.
                Extension.HandleError(activity, index, saveSuccessTo, saveErrorTo, reportError, errorstring, exception);
                return;
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                // Reached only when the scope and the CV mappings were both set up without an
                // exception.
                Extension.SetVariable(saveSuccessTo, true);
            }
        }

        [Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{32556D7F-70C2-49AD-BA70-2A6E5B0F5976}",
            Category = CATEGORY, Subject = SUBJECT, Check = "Delete selected application sequence(s)",
            Parameters = P_SAVE_SUCCESS_TO + "," +
            P_SAVE_ERROR_TO + "," +
            P_REPORT_ERROR + "," +
            P_REGION + "," +
            P_APPLICATION_NUMBER + "," +
            P_APPLICATION_TYPE + "," +
            P_APPLICATION_ROOT_ID + "," +
            P_SUBMISSION_ROOT_ID + "," +
            P_SEQUENCES,
            LicKey = LIC_KEY_ECTD)]
        public void DeleteSelectedApplicationSequences(IWorkflowActivity rule, Dictionary<string, ActionParam> modParams)
        {
            var index = Extension.GetActionParamsIndex(rule, modParams);
            var aparams = rule.Implementations[index].ActionParameters;

            // Unlike SetApplicationScope, the values here are trimmed, and the region is not
            // defaulted to "US".
            var saveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, aparams, modParams, false, string.Empty).Trim();
            var saveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, aparams, modParams, false, string.Empty).Trim();
            var reportError = Misc.BoolFromString(Extension.GetParamResolved(P_REPORT_ERROR, aparams, modParams, false, "false").Trim());

            var region = Extension.GetParamResolved(P_REGION, aparams, modParams, false, string.Empty).Trim();
            var applicationNumber = Extension.GetParamResolved(P_APPLICATION_NUMBER, aparams, modParams, false, string.Empty).Trim();
            var applicationType = Extension.GetParamResolved(P_APPLICATION_TYPE, aparams, modParams, false, string.Empty).Trim();
            var applicationRootId = Extension.GetParamResolved(P_APPLICATION_ROOT_ID, aparams, modParams, false, string.Empty);
            var submissionRootId = Extension.GetParamResolved(P_SUBMISSION_ROOT_ID, aparams, modParams, false, string.Empty);

            var sequences = Extension.GetParamResolved(P_SEQUENCES, aparams, modParams, false, string.Empty).Trim();

            // Success is set to true before the loop; HandleError for a failed sequence is what
            // records the failure.
            Extension.SetVariable(saveSuccessTo, true);
            Extension.SetVariable(saveErrorTo, string.Empty);

            // An empty submission root id becomes null, as in SetApplicationScope.
            submissionRootId = string.IsNullOrEmpty(submissionRootId) ? null : submissionRootId;

            // Comma-separated list with empty entries dropped, so "0001,,0002" deletes two
            // sequences; an empty parameter deletes nothing.
            foreach (var sequence in sequences.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // Looked up inside the try, so an unknown region is reported once for each
                    // sequence.
                    var regionSettings = _submissionCacheConfiguration.GetRegionSettings(region);

                    var submissionUnit = new SubmissionUnit
                    {
                        Region = region,
                        ApplicationIdExtension = applicationNumber,
                        ApplicationCode = applicationType,
                        ApplicationIdRoot = applicationRootId,
                        SubmissionIdRoot = submissionRootId,
                        SequenceNumber = sequence,
                    };

                    // The region's property list that includes the sequence decides which cached
                    // template is removed.
                    _submissionCache.DeleteSubmissionUnitTemplate(submissionUnit, regionSettings.ApplicationScopeResolvedPropertiesWithSequence);
                }
                catch (Exception exception)
                {
                    // A failure is reported for that sequence and the loop goes on with the next
                    // one.
                    Extension.HandleError(rule, index, saveSuccessTo, saveErrorTo, reportError, I18N.AddWrapper("i18n_txt_rpt_delete_application_sequence_error", sequence, applicationNumber, applicationType), exception);
                }
            }
        }

        #endregion eCTD
    }
}
