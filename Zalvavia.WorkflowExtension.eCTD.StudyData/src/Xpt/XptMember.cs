/*
 * Holds one dataset read from or written to an XPT file: its descriptor header fields, its column
 * descriptions in file order, and its rows. Both lists start empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData.Xpt
{
    public class XptMember
    {
        public bool IsDataSetCreated { get; set; }
        public string DataSetName { get; set; }
        public string SasVersion { get; set; }
        public string OperatingSystem { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModificationDate { get; set; }
        public string DataSetLabel { get; set; }
        public string DataSetType { get; set; }
        public List<XptNameStr> NameStrs { get; set; } = new List<XptNameStr>();
        public List<XptObservation> Observations { get; set; } = new List<XptObservation>();
    }
}
