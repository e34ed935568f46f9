/*
 * Supplies the shared constant strings "XML", "General" and "Loop context" used as metadata
 * labels.
 */
namespace Zalvavia.Workflow.Extension.XmlGeneric;

public static class MetaDataConstants
{
    public const string Category = "XML";
    public const string SubjectGeneral = "General";
    public const string SubjectLoopContext = "Loop context";
}
