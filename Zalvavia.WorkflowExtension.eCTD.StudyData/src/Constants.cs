/*
 * Shared string constants for the Study Data actions. They hold the category and subject under
 * which these actions are listed, and the parameter names the actions declare and read.
 */
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData;

/// <summary>
/// Category and subject values that actions expose as their metadata.
/// </summary>
public static class MetaDataConstants
{
    public const string Category = "eCTD";
    public const string Subject = "Study Data";
}

/// <summary>
/// Each value is the exact name looked up when resolving action parameters, so changing one breaks
/// existing workflow definitions that use the old name.
/// </summary>
public static class ParameterNames
{
    // arguments
    public const string ConcatChar = "concat_char";
    public const string CsvSeparator = "csv_separator";
    public const string OnlyMetaData = "only_meta_data";
    public const string OutputFile = "output_file";
    public const string OutputFormat = "output_format";
    public const string ReportError = "report_error";
    public const string SaveAnythingChangedTo = "save_anything_changed_to";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveSuccessTo = "save_success_to";
    public const string SaveValueTo = "save_value_to";
    public const string SearchColumnName = "search_column_name";
    public const string SearchColumnValue = "search_column_value";
    public const string SearchMemberName = "search_member_name";
    public const string ValueColumn = "value_column";
    public const string XmlFile = "xml_file";
    /// <summary>
    /// Paired with ReplaceInvalidXmlCharacters below; the two are separate parameters with distinct
    /// names.
    /// </summary>
    public const string XmlInvalidCharacterReplacement = "xml_invalid_character_replacement";
    public const string XptFile = "xpt_file";
    public const string ReplaceInvalidXmlCharacters = "replace_invalid_xml_characters";
}
