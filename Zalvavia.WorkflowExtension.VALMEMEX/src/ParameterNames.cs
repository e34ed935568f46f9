/*
 * Holds string keys for named parameters; each value is lowercase and underscore-separated, and
 * several match argument names in the CV mapping and submission cache interfaces. Because these
 * are const, their values are copied into every assembly that uses them, so changing a value means
 * rebuilding those callers.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public static class ParameterNames
    {
        public const string AddCouId = "add_cou_id";
        public const string ApplicationNumber = "application_number";
        public const string ApplicationRootId = "application_root_id";
        public const string ApplicationType = "application_type";
        public const string CaseInsensitiveFcKeywordCheck = "case_insensitive_fc_keyword_check";
        public const string CheckLegacyReferences = "check_legacy_references";
        public const string Code = "code";
        public const string CodeSystem = "code_system";
        public const string CompareWith = "compare_with";
        /// <summary>
        /// Matches the cvFolderPaths argument of InitializeCvMappingXml, which takes a sequence of
        /// folder paths.
        /// </summary>
        public const string CvFolderPaths = "cv_folder_paths";
        public const string DatabaseItemId = "database_item_id";
        public const string DatabaseItemType = "database_item_type";
        public const string DatabaseSubjectCode = "database_subject_code";
        public const string DocumentId = "document_id";
        public const string FcContextGroupConcatenator = "fc_context_group_concatenator";
        public const string FcIgnoreContextGroups = "fc_ignore_context_groups";
        public const string FileTypes = "file_types";
        public const string FindingsHelper = "findings_helper";
        public const string Id = "id";
        public const string IgnoreImportAttribute = "ignore_import_attribute";
        public const string IgnorePossibleUpdates = "ignore_possible_updates";
        /// <summary>
        /// Pairs with the includeCvItemsWithEmptyStatus flag of InitializeCvMappingXml.
        /// </summary>
        public const string IncludeCvItemsWithEmptyStatus = "include_cv_items_with_empty_status";
        /// <summary>
        /// Matches the includeFollowingSequences argument of ISubmissionCache.GetSubmissionUnits,
        /// which defaults to false.
        /// </summary>
        public const string IncludeFollowingSequences = "include_following_sequences";
        public const string IndentResult = "indent_result";
        /// <summary>
        /// Matches the isStagingContext argument of ISubmissionCache.SetApplicationScope.
        /// </summary>
        public const string IsStagingContext = "is_staging_context";
        public const string KeepDuplicates = "keep_duplicates";
        public const string MockValidSequencesXml = "mock_valid_sequences_xml";
        public const string OnlyReplacedDeleted = "only_replaced_deleted";
        public const string OnlyCurrentRegulatoryActivity = "only_current_regulatory_activity";
        /// <summary>
        /// The key is the literal string on this line, which is spelled differently from the
        /// constant name; any lookup by key has to use that exact string.
        /// </summary>
        public const string OverwriteSequenceBasedOn = "ovewrite_sequence_based_on";
        public const string ParseDtd = "parse_dtd";
        public const string ReferencedApplication = "referenced_application";
        public const string Region = "region";
        public const string ReportDifferentDisplayName = "report_different_display_name";
        public const string ReportError = "report_error";
        public const string ReportSameDisplayName = "report_same_display_name";
        public const string SaveErrorTo = "save_error_to";
        public const string SaveResultTo = "save_result_to";
        public const string SaveSuccessTo = "save_success_to";
        public const string Sequences = "sequences";
        /// <summary>
        /// Pairs with the skipCvXmlCreation flag of InitializeCvMappingXml.
        /// </summary>
        public const string SkipCvXmlCreation = "skip_cv_xml_creation";
        /// <summary>
        /// Matches the submissionRootId argument of SetApplicationScope and of
        /// GetLegacyRegulatoryActivityReference.
        /// </summary>
        public const string SubmissionRootId = "submission_root_id";
        public const string UseCvFolder = "use_cv_folder";
        public const string UseCvOids = "use_cv_oids";
        public const string UseDisplayNameAsIdentifier = "use_display_name_as_identifier";
        /// <summary>
        /// Matches the useGlobalScope argument of GetSubmissionUnitWithSameSubmissionUnitIdRoot and
        /// GetContextOfUse.
        /// </summary>
        public const string UseGlobalScope = "use_global_scope";
        public const string UseLowercase = "use_lowercase";
        public const string XmlFile = "xml_file";
        public const string XpathChecksum = "xpath_checksum";
        public const string XpathDocument = "xpath_document";
        public const string XpathDocumentFileRef = "xpath_document_file_ref";
        public const string XpathForProgressInfo = "xpath_for_progress_info";
        public const string XpathId = "xpath_id";
        public const string XpathTitle = "xpath_title";
    }
}
