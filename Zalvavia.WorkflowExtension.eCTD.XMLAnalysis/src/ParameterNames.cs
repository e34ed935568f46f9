/*
 * String constants for parameter names. Each value is the snake_case form of its constant's name;
 * for example, SaveResultsToVar becomes save_results_to_var. The triple-slash lines are group
 * labels that name the action or scope of the constants below them, and most constants otherwise
 * run in alphabetical order.
 */
namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public static class ParameterNames
	{
		/// common
		public const string AllowHigherSeqs = "allow_higher_seqs";
		public const string BackboneId = "backbone_id";
		public const string Backbones = "backbones";
        /// checkcrossnodeoperations
        public const string CheckMode = "check_mode";
        /// <summary>
        /// These names follow check_mode under the checkcrossnodeoperations label, which appears
        /// twice in this class.
        /// </summary>
        public const string CheckTransitionFor = "check_transition_for";
		public const string CircularForCurrentSequenceOnly = "circular_for_current_sequence_only";
        public const string CustomRelation = "custom_relation";

		/// dtd
		public const string DtdReference = "dtd_reference";

        /// getvariablebasedonxmldata
        public const string FileExtensionsToCheckFor = "file_extensions_to_check_for";

        /// checkcrossnodeoperations
        public const string ForceIdReference = "force_id_reference";
		/// <summary>
		/// force_lower_or_same_seq and force_lower_seqs, in the next group, are separate keys; the
		/// second sits under the getxpathsfromxml label, so the two spellings are not
		/// interchangeable.
		/// </summary>
		public const string ForceLowerOrSameSeq = "force_lower_or_same_seq";

		/// getxpathsfromxml
		public const string ForceLowerSeqs = "force_lower_seqs";
        public const string HideErrorsFromReport = "hide_errors_from_report";
        public const string HideFindings = "hide_findings";
        public const string HideLoadErrors = "hide_load_errors";
        public const string Id = "id";
        public const string IgnoreListByLocation = "ignore_list_by_location";
        public const string IgnoreListByXmlElement = "ignore_list_by_xml_element";
        public const string IncludeFuture = "include_future";
        public const string IncludeHistory = "include_history";
		public const string IncludeNotAllowedVersions = "include_not_allowed_versions";
        public const string InternalSubset = "internal_subset";
        public const string LeafXpath = "leaf_xpath";
        /// <summary>
        /// The max_value_file, max_value_folder and max_value_path names line up with the filename,
        /// folder and path length message keys in LocalDef.
        /// </summary>
        public const string MaxValueFile = "max_value_file";
        public const string MaxValueFolder = "max_value_folder";
        public const string MaxValuePath = "max_value_path";
		public const string Name = "name";
        public const string NamespacePrefix = "namespace_prefix";
        public const string Operations = "operations";
        public const string Options = "options";
        public const string ParseDtd = "parse_dtd";
		public const string PhysicalFileIgnore = "physical_file_ignore";
		public const string PhysicalFileOnly = "physical_file_only";
		/// <summary>
		/// public_id, system_id and internal_subset are three separate keys, sharing their names
		/// with the three parts of an XML DOCTYPE declaration.
		/// </summary>
		public const string PublicId = "public_id";	
        public const string RegexSyntax = "regex_syntax";
        public const string ReparseFiles = "reparse_files";
		public const string ReportError = "report_error";
		public const string ReportFirstFindingOnly = "report_first_finding_only";
		public const string ReportHistory = "report_history";

        /// all 
        public const string SaveErrorTo = "save_error_to";

		/// validateallbackbones
		public const string SaveErrorsTo = "save_errors_to";
        /// <summary>
        /// Several save keys differ by only a word or a plural. save_error_to (all) and
        /// save_errors_to (validateallbackbones) sit just above, and save_result_to and
        /// save_results_to_var below are also distinct, so choose the exact constant.
        /// </summary>
        public const string SaveInitialIndexFilePathTo = "save_initial_index_file_path_to";
        public const string SavePreviousIndexFilePathTo = "save_previous_index_file_path_to";
        public const string SaveResultTo = "save_result_to";
        public const string SaveResultsToVar = "save_results_to_var";
        public const string SaveSequenceNumberTo = "save_sequence_number_to";
        public const string SaveSuccessTo = "save_success_to";
        public const string SaveVersionTo = "save_version_to";
        public const string SaveXmlFileTo = "save_xml_file_to";
        public const string ShowChecksums = "show_checksums";
        public const string SkipXpathErrors = "skip_xpath_errors";
        public const string StartCountingAfter = "start_counting_after";
        public const string StylesheetReference = "stylesheet_reference";
        public const string SystemId = "system_id";
		public const string UseDeliveredDtdOrSchema = "use_delivered_dtd_or_schema";
		public const string VersionXpath = "version_xpath";
        public const string XmlFile = "xml_file";
        public const string Xpath = "xpath";
        public const string XpathExcludedDtdVersions = "xpath_excluded_dtd_versions";
        public const string XpathRequiredValue = "xpath_required_value";
		/// <summary>
		/// exceptional_operations comes after the alphabetical run rather than beside operations.
		/// </summary>
		public const string ExceptionalOperations = "exceptional_operations";
	}
}
