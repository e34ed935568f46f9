/*
 * Holds the fixed snake_case parameter keys as compile-time string constants, so every use of a
 * key shares one spelling.
 */
namespace Zalvavia.Workflow.Extension.eCTD.AU;

public static class ParameterNames
{
    /// <summary>
    /// Each const value is copied into calling assemblies at compile time, so changing one requires
    /// rebuilding those callers.
    /// </summary>
    public const string CodeFile = "code_file";
    public const string CurrentSequence = "current_sequence";
    public const string Element = "element";
    public const string ParseDtd = "parse_dtd";
    public const string RelatedSequence = "related_sequence";
    public const string SaveResultToFile = "save_result_to_file";
    public const string SaveResultToVariable = "save_result_to_variable";
    public const string XmlFile = "xml_file";
    public const string Xpath = "xpath";
}
