/*
 * XML root jobTemplates holding the job templates as repeated jobTemplate elements with no wrapper
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    [XmlRoot("jobTemplates")]
    public class JobTemplateList
    {
        public JobTemplateList()
        {
            // Starts empty rather than null, so a list created without templates still has an
            // array to read.
            JobTemplates = Array.Empty<JobTemplateDto>();
        }

        public JobTemplateList(IEnumerable<JobTemplateDto> jobTemplates)
        {
            // Copies the sequence into a new array, so later changes to the source don't reach
            // this list.
            JobTemplates = jobTemplates.ToArray();
        }

        [XmlElement("jobTemplate")]
        public JobTemplateDto[] JobTemplates;
    }
}
