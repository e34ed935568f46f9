/*
 * Gathers shared string constants for the extension. These are report text keys with the prefix
 * i18n_txt_rpt, the names and allowed values of submission cache settings, status and operation
 * words for cou and leaf handling, XML attribute names, two keyword type names, a group separator,
 * a file name, an oid, and the relative cv folder path. All members are const, except
 * PATH_TO_CV_FOLDER, which is built with Path.Combine when the type is initialized.
 */
using System.IO;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public static class LocalDef
{
    /// <summary>
    /// The value of each report key in this class is its own constant name in lower case. Keep that
    /// form when adding a key, so the name and the value stay in step.
    /// </summary>
    public const string I18N_TXT_RPT_XMLANALYSIS_CORRECT_CHECKSUM = "i18n_txt_rpt_xmlanalysis_correct_checksum";

    public const string I18N_TXT_RPT_XMLANALYSIS_MISSING_CHECKSUM = "i18n_txt_rpt_xmlanalysis_missing_checksum";

    public const string I18N_TXT_RPT_XMLANALYSIS_PROVIDED_CHECKSUM = "i18n_txt_rpt_xmlanalysis_provided_checksum";

    /// <summary>
    /// Application scope keys: one for an error while setting it, one for a scope that was not
    /// found, and one for a scope that is not set.
    /// </summary>
    public const string I18N_TXT_RPT_SET_APPLICATION_SCOPE_ERROR = "i18n_txt_rpt_set_application_scope_error";

    public const string I18N_TXT_RPT_SET_APPLICATION_SCOPE_NOT_FOUND = "i18n_txt_rpt_set_application_scope_not_found";

    public const string I18N_TXT_RPT_APPLICATION_SCOPE_NOT_SET = "i18n_txt_rpt_application_scope_not_set";

    public const string I18N_TXT_RPT_COULD_NOT_FIND = "i18n_txt_rpt_could_not_find";

    /// <summary>
    /// Each uniqueness group starts with an ERROR key and then has one DUPLICATE key per scope. In
    /// the document, cou and keyword groups, the in-submission-unit duplicate has no _FINDING twin,
    /// while the other scopes do.
    /// </summary>
    public const string I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_ERROR = "i18n_txt_rpt_uniqueness_of_document_id_error";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_DUPLICATE_IN_SUBMISSION_UNIT = "i18n_txt_rpt_uniqueness_of_document_id_duplicate_in_submission_unit";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_DUPLICATE_GLOBAL = "i18n_txt_rpt_uniqueness_of_document_id_duplicate_global";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_DOCUMENT_ID_DUPLICATE_GLOBAL_FINDING = "i18n_txt_rpt_uniqueness_of_document_id_duplicate_global_finding";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_ERROR = "i18n_txt_rpt_uniqueness_of_cou_id_error";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_IN_SUBMISSION_UNIT = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_in_submission_unit";

    /// <summary>
    /// The cou group alone has an OBSOLETE scope, placed between the in-submission-unit and global
    /// scopes, and it comes with its own finding.
    /// </summary>
    public const string I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_OBSOLETE = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_OBSOLETE_FINDING = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_obsolete_finding";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_GLOBAL = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_COU_ID_DUPLICATE_GLOBAL_FINDING = "i18n_txt_rpt_uniqueness_of_cou_id_duplicate_global_finding";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_ERROR = "i18n_txt_rpt_uniqueness_of_keyword_id_error";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_DUPLICATE_IN_SUBMISSION_UNIT = "i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_in_submission_unit";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_DUPLICATE_APPLICATION = "i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_application";

    /// <summary>
    /// The keyword group has a single DUPLICATE_FINDING key, which is shared by its
    /// in-submission-unit and application scopes instead of one finding per scope.
    /// </summary>
    public const string I18N_TXT_RPT_UNIQUENESS_OF_KEYWORD_ID_DUPLICATE_FINDING = "i18n_txt_rpt_uniqueness_of_keyword_id_duplicate_finding";

    /// <summary>
    /// Sequence numbers have only one duplicate scope, so this group is just ERROR, DUPLICATE and
    /// its finding.
    /// </summary>
    public const string I18N_TXT_RPT_UNIQUENESS_OF_SEQUENCE_NUMBER_ERROR = "i18n_txt_rpt_uniqueness_of_sequence_number_error";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_SEQUENCE_NUMBER_DUPLICATE = "i18n_txt_rpt_uniqueness_of_sequence_number_duplicate";

    public const string I18N_TXT_RPT_UNIQUENESS_OF_SEQUENCE_NUMBER_DUPLICATE_FINDING = "i18n_txt_rpt_uniqueness_of_sequence_number_duplicate_finding";

    /// <summary>
    /// Five context of use checks follow, each as a triple of ERROR, a specific key and that key's
    /// _FINDING: code, codesystem, required, allowed and provided once.
    /// </summary>
    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODE_ERROR = "i18n_txt_rpt_keyword_context_of_use_code_error";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODE_INVALID = "i18n_txt_rpt_keyword_context_of_use_code_invalid";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODE_INVALID_FINDING = "i18n_txt_rpt_keyword_context_of_use_code_invalid_finding";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODESYSTEM_ERROR = "i18n_txt_rpt_keyword_context_of_use_codesystem_error";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODESYSTEM_INVALID = "i18n_txt_rpt_keyword_context_of_use_codesystem_invalid";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_CODESYSTEM_INVALID_FINDING = "i18n_txt_rpt_keyword_context_of_use_codesystem_invalid_finding";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_REQUIRED_ERROR = "i18n_txt_rpt_keyword_context_of_use_required_error";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_REQUIRED_MISSING = "i18n_txt_rpt_keyword_context_of_use_required_missing";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_REQUIRED_MISSING_FINDING = "i18n_txt_rpt_keyword_context_of_use_required_missing_finding";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_ALLOWED_ERROR = "i18n_txt_rpt_keyword_context_of_use_allowed_error";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_ALLOWED_INVALID = "i18n_txt_rpt_keyword_context_of_use_allowed_invalid";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_ALLOWED_INVALID_FINDING = "i18n_txt_rpt_keyword_context_of_use_allowed_invalid_finding";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_PROVIDED_ONCE_ERROR = "i18n_txt_rpt_keyword_context_of_use_provided_once_error";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_PROVIDED_ONCE_DUPLICATE = "i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate";

    public const string I18N_TXT_RPT_KEYWORD_CONTEXT_OF_USE_PROVIDED_ONCE_DUPLICATE_FINDING = "i18n_txt_rpt_keyword_context_of_use_provided_once_duplicate_finding";

    /// <summary>
    /// Resolving a keyword has two separate keys, FAIL and ERROR, with no finding for either.
    /// </summary>
    public const string I18N_TXT_RPT_RESOLVE_KEYWORD_FAIL = "i18n_txt_rpt_resolve_keyword_fail";

    public const string I18N_TXT_RPT_RESOLVE_KEYWORD_ERROR = "i18n_txt_rpt_resolve_keyword_error";

    /// <summary>
    /// These three keys are ERROR keys only, with no finding: contact party details, deleting an
    /// application sequence and persisting one.
    /// </summary>
    public const string I18N_TXT_RPT_GET_CONTACT_PARTY_DETAILS_ERROR = "i18n_txt_rpt_get_contact_party_details_error";

    public const string I18N_TXT_RPT_DELETE_APPLICATION_SEQUENCE_ERROR = "i18n_txt_rpt_delete_application_sequence_error";

    public const string I18N_TXT_RPT_PERSIST_APPLICATION_SEQUENCE_ERROR = "i18n_txt_rpt_persist_application_sequence_error";

    /// <summary>
    /// The keyword update check pairs NOT_MARKED with its finding and has a separate ERROR key.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_KEYWORD_UPDATE_NOT_MARKED = "i18n_txt_rpt_check_keyword_update_not_marked";

    public const string I18N_TXT_RPT_CHECK_KEYWORD_UPDATE_NOT_MARKED_FINDING = "i18n_txt_rpt_check_keyword_update_not_marked_finding";

    public const string I18N_TXT_RPT_CHECK_KEYWORD_UPDATE_ERROR = "i18n_txt_rpt_check_keyword_update_error";

    /// <summary>
    /// The context of use definition check has SUSPENDED and ERROR keys, and no finding.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_CONTEXT_OF_USE_DEFINITION_SUSPENDED = "i18n_txt_rpt_check_context_of_use_definition_suspended";

    public const string I18N_TXT_RPT_CHECK_CONTEXT_OF_USE_DEFINITION_ERROR = "i18n_txt_rpt_check_context_of_use_definition_error";

    public const string I18N_TXT_RPT_VALIDITY_OF_COU_REPLACEMENT_ERROR = "i18n_txt_rpt_validity_of_cou_replacement_error";

    /// <summary>
    /// In this group and the lifecycle group below, each _FINDING key comes before its message key.
    /// The order of constants has no effect, because they are used by name.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_ERROR = "i18n_txt_rpt_check_priority_number_changed_error";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_SAME_FINDING = "i18n_txt_rpt_check_priority_number_changed_same_finding";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_SAME = "i18n_txt_rpt_check_priority_number_changed_same";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_MISSING_FLAG_FINDING = "i18n_txt_rpt_check_priority_number_changed_missing_flag_finding";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_CHANGED_MISSING_FLAG = "i18n_txt_rpt_check_priority_number_changed_missing_flag";

    public const string I18N_TXT_RPT_CHECK_VALUES_NOT_CHANGE_LIFECYCLE_ERROR = "i18n_txt_rpt_check_values_not_change_lifecycle_error";

    public const string I18N_TXT_RPT_CHECK_VALUES_NOT_CHANGE_LIFECYCLE_CHANGED_FINDING = "i18n_txt_rpt_check_values_not_change_lifecycle_changed_finding";

    public const string I18N_TXT_RPT_CHECK_VALUES_NOT_CHANGE_LIFECYCLE_CHANGED = "i18n_txt_rpt_check_values_not_change_lifecycle_changed";

    /// <summary>
    /// The four obsolete replacement cases each have a finding and a message key: deleted leaf,
    /// replaced leaf, suspended cou and replaced cou. After them comes one shared ERROR key.
    /// </summary>
    public const string I18N_TXT_RPT_OBSOLETE_DELETED_LEAF_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_deleted_leaf_replacement_finding";

    public const string I18N_TXT_RPT_OBSOLETE_DELETED_LEAF_REPLACEMENT = "i18n_txt_rpt_obsolete_deleted_leaf_replacement";

    public const string I18N_TXT_RPT_OBSOLETE_REPLACED_LEAF_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_replaced_leaf_replacement_finding";

    public const string I18N_TXT_RPT_OBSOLETE_REPLACED_LEAF_REPLACEMENT = "i18n_txt_rpt_obsolete_replaced_leaf_replacement";

    public const string I18N_TXT_RPT_OBSOLETE_SUSPENDED_COU_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_suspended_cou_replacement_finding";

    public const string I18N_TXT_RPT_OBSOLETE_SUSPENDED_COU_REPLACEMENT = "i18n_txt_rpt_obsolete_suspended_cou_replacement";

    public const string I18N_TXT_RPT_OBSOLETE_REPLACED_COU_REPLACEMENT_FINDING = "i18n_txt_rpt_obsolete_replaced_cou_replacement_finding";

    public const string I18N_TXT_RPT_OBSOLETE_REPLACED_COU_REPLACEMENT = "i18n_txt_rpt_obsolete_replaced_cou_replacement";

    public const string I18N_TXT_RPT_OBSOLETE_COU_REPLACEMENT_ERROR = "i18n_txt_rpt_obsolete_cou_replacement_error";

    /// <summary>
    /// NOT_FOUND keys are given separately for document and leaf identifiers, and they share one
    /// ERROR key.
    /// </summary>
    public const string I18N_TXT_RPT_REFERENCED_DOCUMENT_IDENTIFIER_NOT_FOUND = "i18n_txt_rpt_referenced_document_identifier_not_found";

    public const string I18N_TXT_RPT_REFERENCED_LEAF_IDENTIFIER_NOT_FOUND = "i18n_txt_rpt_referenced_leaf_identifier_not_found";

    public const string I18N_TXT_RPT_REFERENCED_DOCUMENT_IDENTIFIER_ERROR = "i18n_txt_rpt_referenced_document_identifier_error";

    /// <summary>
    /// The document update check has a NOT_FOUND key, a TITLE_NOT_CHANGED pair with a finding, and
    /// a MISSING_FLAG key that has no finding.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_ERROR = "i18n_txt_rpt_check_document_update_error";

    public const string I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_NOT_FOUND = "i18n_txt_rpt_check_document_update_not_found";

    public const string I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_TITLE_NOT_CHANGED_FINDING = "i18n_txt_rpt_check_document_update_title_not_changed_finding";

    public const string I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_TITLE_NOT_CHANGED = "i18n_txt_rpt_check_document_update_title_not_changed";

    public const string I18N_TXT_RPT_CHECK_DOCUMENT_UPDATE_MISSING_FLAG = "i18n_txt_rpt_check_document_update_missing_flag";

    /// <summary>
    /// The replaced cou existence check has an ERROR key and one SAME_SUBMISSION_UNIT key, with no
    /// finding.
    /// </summary>
    public const string I18N_TXT_RPT_EXISTENCE_OF_REPLACED_COU_ERROR = "i18n_txt_rpt_existence_of_replaced_cou_error";

    public const string I18N_TXT_RPT_EXISTENCE_OF_REPLACED_COU_SAME_SUBMISSION_UNIT = "i18n_txt_rpt_existence_of_replaced_cou_same_submission_unit";

    /// <summary>
    /// Submission id, application id and submission unit id uniqueness each follow ERROR, DUPLICATE
    /// and DUPLICATE_FINDING.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_SUBMISSION_ID_UNIQUE_ERROR = "i18n_txt_rpt_check_submission_id_unique_error";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_ID_UNIQUE_DUPLICATE = "i18n_txt_rpt_check_submission_id_unique_duplicate";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_ID_UNIQUE_DUPLICATE_FINDING = "i18n_txt_rpt_check_submission_id_unique_duplicate_finding";

    public const string I18N_TXT_RPT_CHECK_APPLICATION_ID_UNIQUE_ERROR = "i18n_txt_rpt_check_application_id_unique_error";

    public const string I18N_TXT_RPT_CHECK_APPLICATION_ID_UNIQUE_DUPLICATE = "i18n_txt_rpt_check_application_id_unique_duplicate";

    public const string I18N_TXT_RPT_CHECK_APPLICATION_ID_UNIQUE_DUPLICATE_FINDING = "i18n_txt_rpt_check_application_id_unique_duplicate_finding";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_UNIT_ID_UNIQUE_ERROR = "i18n_txt_rpt_check_submission_unit_id_unique_error";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_UNIT_ID_UNIQUE_DUPLICATE = "i18n_txt_rpt_check_submission_unit_id_unique_duplicate";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_UNIT_ID_UNIQUE_DUPLICATE_FINDING = "i18n_txt_rpt_check_submission_unit_id_unique_duplicate_finding";

    /// <summary>
    /// Priority number uniqueness has two duplicate scopes, application and submission unit, each
    /// with its own finding.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_ERROR = "i18n_txt_rpt_check_priority_number_unique_error";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_APPLICATION = "i18n_txt_rpt_check_priority_number_unique_duplicate_application";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_APPLICATION_FINDING = "i18n_txt_rpt_check_priority_number_unique_duplicate_application_finding";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_SUBMISSION_UNIT = "i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit";

    public const string I18N_TXT_RPT_CHECK_PRIORITY_NUMBER_UNIQUE_DUPLICATE_SUBMISSION_UNIT_FINDING = "i18n_txt_rpt_check_priority_number_unique_duplicate_submission_unit_finding";

    public const string I18N_TXT_RPT_GET_CURRENT_STUDY_VIEW_ERROR = "i18n_txt_rpt_get_current_study_view_error";

    /// <summary>
    /// The referenced submission check and the promotional regulatory contact check below it each
    /// follow ERROR, NOT_FOUND and NOT_FOUND_FINDING.
    /// </summary>
    public const string I18N_TXT_RPT_CHECK_SUBMISSION_REFERENCED_ERROR = "i18n_txt_rpt_check_submission_referenced_error";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_REFERENCED_NOT_FOUND = "i18n_txt_rpt_check_submission_referenced_not_found";

    public const string I18N_TXT_RPT_CHECK_SUBMISSION_REFERENCED_NOT_FOUND_FINDING = "i18n_txt_rpt_check_submission_referenced_not_found_finding";

    public const string I18N_TXT_RPT_CHECK_PROMOTIONAL_REGULATORY_CONTACT_ERROR = "i18n_txt_rpt_check_promotional_regulatory_contact_error";

    public const string I18N_TXT_RPT_CHECK_PROMOTIONAL_REGULATORY_CONTACT_NOT_FOUND = "i18n_txt_rpt_check_promotional_regulatory_contact_not_found";

    public const string I18N_TXT_RPT_CHECK_PROMOTIONAL_REGULATORY_CONTACT_NOT_FOUND_FINDING = "i18n_txt_rpt_check_promotional_regulatory_contact_not_found_finding";

    /// <summary>
    /// The remaining report keys are ERROR keys for lookups, with no finding.
    /// </summary>
    public const string I18N_TXT_RPT_GET_REGULATORY_ACTIVITY_SUMMARY_ERROR = "i18n_txt_rpt_get_regulatory_activity_summary_error";

    public const string I18N_TXT_RPT_GET_DOCUMENT_DETAILS_ERROR = "i18n_txt_rpt_get_document_details_error";

    public const string I18N_TXT_RPT_EXISTENCE_REFERENCED_APPLICATION_ERROR = "i18n_txt_rpt_existence_referenced_application_error";

    public const string I18N_TXT_RPT_GET_LEAF_COU_ERROR = "i18n_txt_rpt_get_leaf_cou_error";

    /// <summary>
    /// Cache type values in lower case. The third value, database_reset_application, is declared
    /// further down, after the setting names.
    /// </summary>
    public const string SUBMISSION_CACHE_TYPE_LOCAL = "local";

    public const string SUBMISSION_CACHE_TYPE_DATABASE = "database";

    /// <summary>
    /// Setting names share the prefix r_. The endpoint setting below is internal, so code outside
    /// this assembly cannot reference it.
    /// </summary>
    public const string R_SUBMISSION_CACHE_DB_CONNECTION_STRING_SETTINGS = "r_submission_cache_db_connection_string_settings";

    public const string R_SUBMISSION_CACHE = "r_submission_cache";

    public const string R_SUBMISSION_CACHE_SEQUENCES = "r_submission_cache_sequences";

    public const string SUBMISSION_CACHE_TYPE_DATABASE_RESET_APPLICATION = "database_reset_application";

    internal const string R_APPLICATION_SEQUENCES_REPOSITORY_ENDPOINT = "r_application_sequences_repository_endpoint";

    /// <summary>
    /// Values whose constant names share the SUBMISSION_CACHE_SEQUENCES prefix: all, imported, file
    /// and endpoint.
    /// </summary>
    public const string SUBMISSION_CACHE_SEQUENCES_ALL = "all";

    public const string SUBMISSION_CACHE_SEQUENCES_IMPORTED = "imported";

    public const string SUBMISSION_CACHE_SEQUENCES_FILE = "file";

    public const string SUBMISSION_CACHE_SEQUENCES_ENDPOINT = "endpoint";

    /// <summary>
    /// Cou status words, all in lower case. An ordinal comparison against "Active" would therefore
    /// not match.
    /// </summary>
    public const string COU_STATUS_SUSPENDED = "suspended";

    public const string COU_STATUS_ACTIVE = "active";

    public const string COU_STATUS_OBSOLETE = "obsolete";

    /// <summary>
    /// Unlike the lowercase tokens around them, these two are capitalised, and CONTEXT_OF_USE
    /// contains spaces. Under an ordinal comparison they equal only text written in exactly this
    /// form.
    /// </summary>
    public const string CONTEXT_OF_USE = "Context of Use";

    public const string LEAF = "Leaf";

    /// <summary>
    /// Leaf operation words, all in lower case.
    /// </summary>
    public const string LEAF_OPERATION_APPEND = "append";

    public const string LEAF_OPERATION_DELETE = "delete";

    public const string LEAF_OPERATION_NEW = "new";

    public const string LEAF_OPERATION_REPLACE = "replace";

    /// <summary>
    /// XML names are case-sensitive, so the camel-case causedById and causedInSequence must be
    /// written exactly like this in any XML matched against them.
    /// </summary>
    public const string COU_LEAF_XML_ID = "id";

    public const string COU_LEAF_XML_TYPE = "type";

    public const string COU_LEAF_XML_STATUS = "status";

    public const string COU_LEAF_XML_CAUSED_BY_ID = "causedById";

    public const string COU_LEAF_XML_CAUSED_IN_SEQUENCE = "causedInSequence";

    /// <summary>
    /// Two keyword type names that differ only in their number suffix.
    /// </summary>
    public const string ICH_KEYWORD_TYPE_8 = "ich_keyword_type_8";

    public const string ICH_KEYWORD_TYPE_11 = "ich_keyword_type_11";

    /// <summary>
    /// A two-character separator. Splitting on "$" or on "_" alone would not match it, so code must
    /// use the whole string.
    /// </summary>
    public const string CONTEXT_GROUP_SEPARATOR = "$_";

    /// <summary>
    /// Internal file name for cou codes with keywords.
    /// </summary>
    internal const string COU_CODES_WITH_KEYWORDS_XML = "cou-codes-with-keywords.xml";
    
    /// <summary>
    /// Internal dotted oid string, kept exactly as given.
    /// </summary>
    internal const string LEAF_REFERENCE_OID = "2.16.840.1.113883.3.989.2.2.1.13.1";

    /// <summary>
    /// This cannot be const, because Path.Combine runs when the type is initialized. The parts are
    /// joined with the platform separator, which gives DTD\ectd-4.0\cv on Windows and
    /// DTD/ectd-4.0/cv on Linux. The path is relative.
    /// </summary>
    internal static string PATH_TO_CV_FOLDER = Path.Combine("DTD", "ectd-4.0", "cv");
}
