/*
 * Holds the snake_case parameter keys that the docuBridge workflow actions use to read their
 * inputs and to name the variables they write. Each action builds its own `Parameters` set from
 * these constants and passes the same constants to `GetParameterResolved`. So a key is accepted
 * and read only when both places use it. `CommonParameters` groups the connection, error and
 * progress keys that every action in this document also lists at the head of its own set.
 */
namespace Zalvavia.Workflow.Extension.docuBridge
{
    public static class ParameterNames
    {
        /// <summary>
        /// These are C# const fields, so their string values are compiled into every referencing
        /// assembly. Changing a value means rebuilding those assemblies, and workflow definitions
        /// that still use the old key will stop matching.
        /// </summary>
        public const string AppName = "app_name";
        public const string Application = "application";
        public const string ApplicationFolderName = "application_folder_name";
        public const string ApplicationName = "application_name";
        public const string ApplicationPath = "application_path";
        public const string ApplicationSequences = "application_sequences";

        /// <summary>
        /// `SetAttributeAction` finds extra attribute pairs by name. Any parameter ending in
        /// "attribute_key" is paired with the same name with that suffix replaced by
        /// "attribute_values", or failing that "attribute_value". These three values must stay in
        /// that suffix form.
        /// </summary>
        public const string AttributeKey = "attribute_key";
        public const string AttributeValues = "attribute_values";
        public const string AttributeValue = "attribute_value";

        public const string AutoFileType = "auto_file_type";
        public const string AutomaticallySelectLevel = "automatically_select_level";

        /// <summary>
        /// Read as a boolean that defaults to "false" when absent, then passed unchanged to the
        /// permission call.
        /// </summary>
        public const string ClearExisting = "clear_existing";
        public const string CmsSpecificParams = "cms_specific_params";
        public const string CmsType = "cms_type";
        public const string Component = "component";
        /// <summary>
        /// Separator for attribute values, defaulting to "|". `SetAttributeAction` uses it both to
        /// split the values it writes and to join the values it reads back for verification.
        /// </summary>
        public const string ConcatString = "concat_string";

        public const string ContainerId = "container_id";
        public const string CreateAsNewVersion = "create_as_new_version";
        public const string CreateAsPlan = "create_as_plan";
        public const string CreateAsTemplate = "create_as_template";
        public const string CustomProcedure = "custom_procedure";

        public const string Description = "description";

        /// <summary>
        /// These five docuBridge keys, together with the report, save and progress keys, make up
        /// the ten common parameters gathered by `GetDefaultParameters`.
        /// </summary>
        public const string DocubridgePassword = "docubridge_password";
        public const string DocubridgeSpecificParams = "docubridge_specific_params";
        public const string DocubridgeUseNewConnection = "docubridge_use_new_connection";
        public const string DocubridgeUser = "docubridge_user";
        public const string DocubridgeUserModeConnection = "docubridge_user_mode_connection";

        public const string DocumentType = "document_type";
        public const string DocumentTypeKey = "document_type_key";

        public const string DvoDocumentId = "dvo_document_id";
        public const string DvoFolderId = "dvo_folder_id";
        public const string DvoId = "dvo_id";
        /// <summary>
        /// Comma-separated list of dvo ids; empty entries are dropped before the list reaches the
        /// permission call.
        /// </summary>
        public const string DvoIds = "dvo_ids";
        public const string DvoVersionId = "dvo_version_id";

        public const string Email = "email";

        public const string FilePath = "file_path";
        public const string FolderId = "folder_id";
        public const string FolderIds = "folder_ids";
        public const string Format = "format";
        public const string FoundationUrl = "foundation_url";

        public const string GroupName = "group_name";
        public const string GroupedChildApplication = "grouped_child_application";
        public const string GroupedChildSequence = "grouped_child_sequence";
        public const string GroupingApp = "grouping_app";
        public const string GroupingSeq = "grouping_seq";

        public const string ImportAsNewApplication = "import_as_new_application";
        public const string ImportBookmarks = "import_bookmarks";
        public const string ImportHyperlinks = "import_hyperlinks";

        public const string IsDelete = "is_delete";
        public const string IsRecursiveMode = "is_recursive_mode";
        public const string IsTestMode = "is_test_mode";
        public const string ItemId = "item_id";

        public const string JobId = "job_id";
        public const string JobQueryMillisecs = "job_query_millisecs";

        public const string LogIncluded = "log_included";
        public const string LogSkipCount = "log_skip_count";
        public const string LogTakeCount = "log_take_count";

        public const string NamedParamLinks = "named_param_links";
        public const string NamedParamValidate = "named_param_validate";

        /// <summary>
        /// The single mandatory input of `UpdateAttributesAction`; it is trimmed, and an empty
        /// value is rejected.
        /// </summary>
        public const string ObjectId = "object_id";
        public const string Operation = "operation";

        public const string PackageName = "package_name";
        public const string ParseDtd = "parse_dtd";
        /// <summary>
        /// Must parse as an int, or `SetPermissionAction` fails before connecting.
        /// </summary>
        public const string Permission = "permission";
        public const string PoolName = "pool_name";
        public const string PoolType = "pool_type";
        public const string ProgressText = "progress_text";

        public const string ReportError = "report_error";
        public const string ResolveDictionaryKeys = "resolve_dictionary_keys";
        public const string ResolveWithDictionary = "resolve_with_dictionary";

        public const string SaveContentTo = "save_content_to";
        public const string SaveDescriptionTo = "save_description_to";
        public const string SaveDocubridgeJobidTo = "save_docubridge_jobid_to";
        public const string SaveDocumentCountTo = "save_document_count_to";
        public const string SaveDocumentIdTo = "save_document_id_to";
        public const string SaveEmailTo = "save_email_to";
        public const string SaveErrorTo = "save_error_to";
        public const string SaveErrorcodeTo = "save_errorcode_to";
        public const string SaveFolderIdTo = "save_folder_id_to";
        public const string SaveJobResultToFile = "save_job_result_to_file";
        public const string SaveJobResultToVar = "save_job_result_to_var";
        public const string SaveObjectCountTo = "save_object_count_to";
        public const string SaveObjectIdTo = "save_object_id_to";
        public const string SavePoolsToFile = "save_pools_to_file";
        public const string SavePoolsToVariable = "save_pools_to_variable";
        /// <summary>
        /// These save keys name workflow variables or files that receive results. An empty value
        /// means that output is skipped.
        /// </summary>
        public const string SaveResultAs = "save_result_as";
        public const string SaveResultAsXml = "save_result_as_xml";
        public const string SaveResultCountTo = "save_result_count_to";
        public const string SaveResultTo = "save_result_to";
        public const string SaveResultToFile = "save_result_to_file";
        public const string SaveResultToVar = "save_result_to_var";
        /// <summary>
        /// Trimmed before use. In XML mode the value is written with indirection; in list mode it
        /// is written directly.
        /// </summary>
        public const string SaveResultToVariable = "save_result_to_variable";
        /// <summary>
        /// Separator used to join search hits into the result variable; it defaults to "," when
        /// empty.
        /// </summary>
        public const string SaveResultToVariableConcat = "save_result_to_variable_concat";
        /// <summary>
        /// Set to "False" at the start of each action. In `UpdateAttributesAction` it receives the
        /// call's result text instead of "True".
        /// </summary>
        public const string SaveSuccessTo = "save_success_to";
        public const string SaveToVar = "save_to_var";
        public const string SaveValueTo = "save_value_to";
        public const string SaveVersionCountTo = "save_version_count_to";
        public const string SaveVersionIdTo = "save_version_id_to";
        public const string SaveVersionTo = "save_version_to";
        public const string SearchAppAttribute = "search_app_attribute";
        /// <summary>
        /// Used by the search only when the criteria text is empty; if both are empty the search
        /// fails.
        /// </summary>
        public const string SearchCriteriaFile = "search_criteria_file";
        public const string SearchCriteriaText = "search_criteria_text";
        public const string Sequence = "sequence";
        public const string SetAsCurrentVersion = "set_as_current_version";
        public const string SetCurrentVersion = "set_current_version";
        public const string SourceObjectId = "source_object_id";
        public const string StfLeafIds = "stf_leaf_ids";
        public const string TocSections = "toc_sections";
        public const string UseAsyncMode = "use_async_mode";
        public const string UserId = "user_id";
        /// <summary>
        /// "user" or empty requires at least one user id. "public" or "world" turns an empty id
        /// list into the single id 0.
        /// </summary>
        public const string UserIdType = "user_id_type";
        public const string UserIds = "user_ids";
        public const string UserName = "user_name";
        /// <summary>
        /// Read as a boolean that defaults to false; when true, each written attribute is read back
        /// and compared as a string.
        /// </summary>
        public const string VerifyAttribute = "verify_attribute";
        public const string Version = "version";

        /// <summary>
        /// A readonly reference to a mutable array. The action classes do not use this array; they
        /// repeat the same ten names in their own sets, so additions here must be mirrored there.
        /// </summary>
        public static readonly string[] CommonParameters =
        {
            DocubridgeUser, DocubridgePassword, ReportError, SaveErrorTo, SaveErrorcodeTo, SaveSuccessTo,
            DocubridgeUserModeConnection, ProgressText, DocubridgeUseNewConnection,
            FoundationUrl
        };
    }
}
