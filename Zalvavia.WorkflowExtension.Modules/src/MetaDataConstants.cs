/*
 * Category and subject strings the invoke-module action reports as metadata.
 */
namespace Zalvavia.Workflow.Extension.Modules;

public static class MetaDataConstants
{
    public const string Category = "Internal";

    public const string SubjectModules = "Automator Modules";
}
