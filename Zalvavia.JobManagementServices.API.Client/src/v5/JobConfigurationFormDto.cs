/*
 * Answer type of JobTemplates_ConfigureTemplateAsync; it declares no members and keeps no fields.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobConfigurationFormDto
    {
    }
}
