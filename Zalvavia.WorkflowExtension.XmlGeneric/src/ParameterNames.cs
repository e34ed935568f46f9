/*
 * Holds the string keys for the extension's parameters as constants, so code can refer to a
 * parameter by a C# name instead of repeating its text. Each value is lowercase with underscores,
 * and the constants are listed alphabetically by name.
 */
namespace Zalvavia.Workflow.Extension.XmlGeneric;

/// <summary>
/// These are const fields, so the compiler copies each value into every assembly that uses it;
/// changing a value only reaches other assemblies once they are rebuilt.
/// </summary>
public static class ParameterNames
{
  public const string AddRootElement = "add_root_element";
  public const string ArrayItemElement = "array_item_element";
  public const string ArrayRootElement = "array_root_element";
  public const string AttributeName = "attribute_name";
  public const string AvoidOutputRedirection = "avoid_output_redirection";
  public const string Backbones = "backbones";
  public const string CacheLocation = "cache_location";
  public const string ConcatChars = "concat_chars";
  public const string ConcatResults = "concat_results";
  public const string CustomRelation = "custom_relation";
  public const string CustomValue = "custom_value";
  public const string DatabaseItemId = "database_item_id";
  public const string DatabaseItemType = "database_item_type";
  public const string DatabaseSubjectCode = "database_subject_code";
  public const string DtdOrSchemaLocation = "dtd_or_schema_location";
  public const string FindingsHelper = "findings_helper";
  /// <summary>
  /// The value "get_innerxml" does not split words the way the name does; only the string matters
  /// as a key, so keep it exactly as written.
  /// </summary>
  public const string GetInnerXml = "get_innerxml";
  public const string HideErrorsFromReport = "hide_errors_from_report";
  public const string HideFindings = "hide_findings";
  public const string Id = "id";
  public const string IgnoreRoot = "ignore_root";
  public const string Invoke = "invoke";
  public const string JsonFile = "json_file";
  public const string JsonPath = "json_path";
  public const string LoopVarName = "loop_var_name";
  public const string Namespaces = "namespaces";
  public const string NoJsonParse = "no_json_parse";
  public const string OutputEncoding = "output_encoding";
  public const string ParseDtd = "parse_dtd";
  public const string PreserveWhitespace = "preserve_whitespace";
  /// <summary>
  /// The key names for private and public keys and their file variants are four separate strings;
  /// this class stores only the names, never the key material.
  /// </summary>
  public const string PrivateKey = "private_key";
  public const string PrivateKeyFile = "private_key_file";
  public const string PublicKey = "public_key";
  public const string PublicKeyFile = "public_key_file";
  public const string Regex = "regex";
  public const string ReportDuplicates = "report_duplicates";
  public const string ReportError = "report_error";
  public const string ReportLoadProblem = "report_load_problem";
  public const string ReportMissingFile = "report_missing_file";
  public const string ReportProgress = "report_progress";
  public const string ResultSeparator = "result_separator";
  /// <summary>
  /// SaveErrorTo and SaveErrorsTo differ by one letter but are distinct keys, so a parameter
  /// spelled with one is not matched by a lookup using the other.
  /// </summary>
  public const string SaveErrorTo = "save_error_to";
  public const string SaveErrorsTo = "save_errors_to";
  public const string SaveNodeLocalNameToVariable = "save_node_localname_to_variable";
  public const string SaveNodeNameToVariable = "save_node_name_to_variable";
  public const string SaveResultCountTo = "save_result_count_to";
  /// <summary>
  /// The SaveResultTo, SaveResultToVar, SaveResultToVariable and SaveToVariable values are all
  /// different strings; merging or renaming any of them changes which parameter text a lookup
  /// finds.
  /// </summary>
  public const string SaveResultTo = "save_result_to";
  public const string SaveResultToFile = "save_result_to_file";
  public const string SaveResultToVar = "save_result_to_var";
  public const string SaveResultToVariable = "save_result_to_variable";
  public const string SaveSuccessTo = "save_success_to";
  public const string SaveToFile = "save_to_file";
  public const string SaveToVariable = "save_to_variable";
  public const string SchemaNamespace = "schema_namespace";
  public const string SeparatorForCombinedResults = "separator_for_combined_results";
  public const string SeparatorXpathResults = "separator_xpath_results";
  public const string TargetType = "target_type";
  public const string UseDummyForMissingExternalXml = "use_dummy_for_missing_external_xml";
  public const string UseIndirectionForVariable = "use_indirection_for_variable";
  public const string UseSchema = "use_schema";
  public const string UseXmlReader = "use_xml_reader";
  public const string WithNamespacePrefix = "with_namespace_prefix";
  public const string XmlFile = "xml_file";
  public const string XmlFileOut = "xml_file_out";
  public const string Xpath = "xpath";
  /// <summary>
  /// Xpath, Xpath1 and Xpath2 are separate keys, so "xpath_1" is never treated as "xpath".
  /// </summary>
  public const string Xpath1 = "xpath_1";
  public const string Xpath2 = "xpath_2";
  public const string XpathExtEnum = "xpath_ext_enum";
  /// <summary>
  /// XPaths maps to "xpaths", which differs from Xpath's "xpath" by one trailing letter.
  /// </summary>
  public const string XPaths = "xpaths";
  public const string XsltFile = "xslt_file";
  public const string XsltString = "xslt_string";
}
