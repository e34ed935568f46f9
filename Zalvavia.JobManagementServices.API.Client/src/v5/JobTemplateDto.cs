/*
 * A job template with its identifiers, display texts, categories and a preview image, plus flags
 * telling whether it is configurable and user selectable.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobTemplateDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TechnicalName { get; set; }
        public string Description { get; set; }
        public System.Collections.Generic.ICollection<string> Categories { get; set; }
        public string PreviewImage { get; set; }
        public bool Configurable { get; set; }
        public bool IsUserSelectable { get; set; }
    }
}
