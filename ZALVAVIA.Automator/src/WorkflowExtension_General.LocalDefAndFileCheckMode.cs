/*
 * Declares shared constants and a flags enum for the general workflow extension. LocalDef holds
 * the lookup keys for localized report messages, each key's value being the lower-case form of its
 * constant's name, together with a few command parameter names. FileCheckMode, nested in the
 * partial WorkflowExtension_General class, gives each kind of file or folder check its own bit, so
 * several kinds can be joined into one value and tested one by one. Nothing here holds state or
 * needs calls in any order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Compression;
using System.Net.Sockets;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using AutomatorContracts;
using Strings = AutomatorGlobals.Strings;
using FilesAndFolders = AutomatorGlobals.FilesAndFolders;
using AutomatorGlobals;
using static AutomatorContracts.HelperActions.PartnerSystem;
using static AutomatorGlobals.Cryptography;
using HelperActions = AutomatorContracts.HelperActions;
using TimeZoneConverter;
using System.Dynamic;
using static AutomatorContracts.DebugHelpers;
using Name = System.String;
using Value = System.Object;
using Commands = System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>>;
using FunctionAttributes = System.Collections.Generic.Dictionary<string, string>;
using static AutomatorContracts.Constants;
using static WorkflowExtension_General.General;


namespace ZALVAVIA.Automator
{
    /// <summary>
    /// Every member is a const, so each value is copied into the compiled code of whatever uses it;
    /// after changing a value, rebuild every assembly that references this class, or it keeps the
    /// old string.
    /// </summary>
    public static class LocalDef
    {
        /// <summary>
        /// Each value is a message key, not display text, so editing the string changes which
        /// message it points to, while renaming only the constant does not.
        /// </summary>
        public const string I18N_TXT_RPT_GENERAL_MAX_FILE_SIZE_EXCEEDED = "i18n_txt_rpt_general_max_file_size_exceeded";
        public const string I18N_TXT_RPT_GENERAL_EMPTY_FOLDER = "i18n_txt_rpt_general_empty_folder";
        public const string I18N_TXT_RPT_GENERAL_ERROR = "i18n_txt_rpt_general_error";
        public const string I18N_TXT_RPT_GENERAL_INVALID_SYNTAX = "i18n_txt_rpt_general_invalid_syntax";
        public const string I18N_TXT_RPT_GENERAL_INVALID_FILES_FOUND = "i18n_txt_rpt_general_invalid_files_found";
        public const string I18N_TXT_RPT_GENERAL_INVALID_NUMBER_OF_FILES_FOUND = "i18n_txt_rpt_general_invalid_number_of_files_found";
        public const string I18N_TXT_RPT_GENERAL_EXPECTED = "i18n_txt_rpt_general_expected";
        public const string I18N_TXT_RPT_GENERAL_EXPECTED_CHECKSUM = "i18n_txt_rpt_general_expected_checksum";
        public const string I18N_TXT_RPT_GENERAL_PROVIDED_CHECKSUM = "i18n_txt_rpt_general_provided_checksum";
        public const string I18N_TXT_RPT_GENERAL_FOUND = "i18n_txt_rpt_general_found";
        public const string I18N_TXT_RPT_GENERAL_ACTUAL = "i18n_txt_rpt_general_actual";
        public const string I18N_TXT_RPT_GENERAL_FOLDER_NOT_FOUND = "i18n_txt_rpt_general_folder_not_found";
        public const string I18N_TXT_RPT_GENERAL_INVALID_FOLDERS = "i18n_txt_rpt_general_invalid_folders";
        public const string I18N_TXT_RPT_GENERAL_INVALID_NUMBER_OF_FOLDERS_FOUND = "i18n_txt_rpt_general_invalid_number_of_folders_found";
        public const string I18N_TXT_RPT_GENERAL_MISSING_FILES = "i18n_txt_rpt_general_missing_files";
        public const string I18N_TXT_RPT_GENERAL_ACCESS_DENIED = "i18n_txt_rpt_general_access_denied";
        public const string I18N_TXT_RPT_GENERAL_INVALID_FILE_ATTRIBUTE = "i18n_txt_rpt_general_invalid_file_attribute";
        public const string I18N_TXT_RPT_GENERAL_INVALID_FILE_CONTENT = "i18n_txt_rpt_general_invalid_file_content";
        /// <summary>
        /// The digit is part of the key string itself, so MISMATCH1 and MISMATCH2 are two separate
        /// keys, each needing its own entry wherever these keys are resolved.
        /// </summary>
        public const string I18N_TXT_RPT_GENERAL_VARIABLE_MISMATCH1 = "i18n_txt_rpt_general_variable_mismatch1";
        public const string I18N_TXT_RPT_GENERAL_VARIABLE_MISMATCH2 = "i18n_txt_rpt_general_variable_mismatch2";
        public const string I18N_TXT_RPT_GENERAL_VARIABLE_MATCH = "i18n_txt_rpt_general_variable_match";
        public const string I18N_TXT_RPT_GENERAL_INFO_OUTPUT = "i18n_txt_rpt_general_info_output";
        
        public const string I18N_TXT_RPT_GENERAL_FILE_DOES_NOT_EXIST = "i18n_txt_rpt_general_file_does_not_exist";
        /// <summary>
        /// This key lacks the _txt_ and _general_ parts its neighbours carry; use its value exactly
        /// as written.
        /// </summary>
        public const string I18N_RPT_CANNOT_FIND_FILE_OR_FOLDER = "i18n_rpt_cannot_find_file_or_folder";
        public const string I18N_TXT_RPT_OR = "i18n_txt_rpt_or";
        public const string I18N_TXT_RPT_GENERAL_COULD_NOT_CREATE_SYMLINK = "i18n_txt_rpt_general_could_not_create_symlink";
        public const string I18N_TXT_RPT_GENERAL_NO_TEXT_OR_PATH = "i18n_txt_rpt_general_no_text_or_path";
        public const string I18N_TXT_RPT_GENERAL_MISSING_FILE_OR_VARIABLE = "i18n_txt_rpt_general_missing_file_or_variable";
        public const string I18N_TXT_RPT_GENERAL_FAILED_TO_READ_INPUT_FILE = "i18n_txt_rpt_general_failed_to_read_input_file";
        public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_ENCODE_INPUT = "i18n_txt_rpt_general_unable_to_encode_input";
        public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_DECODE_INPUT = "i18n_txt_rpt_general_unable_to_decode_input";
        public const string I18N_TXT_RPT_GENERAL_UNABLE_TO_SAVE_RESULT_TO_FILE = "i18n_txt_rpt_general_unable_to_save_result_to_file";
        public const string I18N_TXT_RPT_GENERAL_DECODING_ONLY_TO_FILE = "i18n_txt_rpt_general_decoding_only_to_file";
        public const string I18N_TXT_RPT_GENERAL_PROVIDE_PATH_TO_FILE = "i18n_txt_rpt_general_provide_path_to_file";

        /// <summary>
        /// These values are parameter names rather than message keys, so they carry no i18n prefix
        /// and are plain lower-case words.
        /// </summary>
        public const string PARAM_FILTER = "filter";
        public const string PARAM_SAVE_TO_FILE = "save_to_file";
        public const string PARAM_SAVE_TO_VAR = "save_to_var";
        public const string PARAM_HIDE_FINDINGS = "hide_findings";
    }

    public partial class WorkflowExtension_General : IWorkflowExtension
    {
        // the bitwise operators & ^ | ~ (and, xor, or, not) can be used 
        [Flags]
        enum FileCheckMode
        {
            /// <summary>
            /// Zero sets no bit, so (mode &amp; notset) is always 0 and Enum.HasFlag(notset) is
            /// always true; test for it with mode == FileCheckMode.notset instead.
            /// </summary>
            notset = 0,             // 0000 0000
            single_folder = 1,      // 0000 0001 - check if a folder EXISTS
            single_file = 2,        // 0000 0010 - check if a file EXISTS
            single_path = 4,        // 0000 0100
            /// <summary>
            /// Each member from single_folder on is the next power of two, one bit apiece, so
            /// joining with | never mixes them up: files_in_folder | files_recursively is 8 + 16 =
            /// 24, binary 0001 1000, and (24 &amp; files_recursively) != 0 picks out the second.
            /// </summary>
            files_in_folder = 8,    // 0000 1000
            files_recursively = 16,  // 0001 0000
            folders_recursively = 32,    // 0010 0000
            paths_in_folder = 64,      // 0100 0000
            /// <summary>
            /// 128 fills the eighth bit shown in the binary comments; a further member would take
            /// 256, which the enum's default int base still holds, though it no longer fits the
            /// one-byte pattern written beside these members.
            /// </summary>
            paths_recursively = 128      // 1000 0000
        }
    }    
}
