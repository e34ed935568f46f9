/*
 * Plain data holder for a document's SAS version, operating system, creation and modification
 * dates and its list of members, which starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    public class XptDocument
    {
        public string SasVersion { get; set; }

        public string OperatingSystem { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime ModificationDate { get; set; }
        
        public List<XptMember> Members { get; set; } = new List<XptMember>();
    }
}
