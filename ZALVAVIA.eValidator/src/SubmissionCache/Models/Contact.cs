/*
 * Plain data holder for one contact tied to a submission unit through SubmissionUnitIdFk, with its
 * contact person kept as a string.
 */
using System.Xml.Serialization;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    public class Contact
    {
        public long SubmissionUnitIdFk { get; set; }

        public long Id { get; set; }

        public string IdRoot { get; set; }

        public string Code { get; set; }

        public string StatusCode { get; set; }
        
        public string ContactPersonXml { get; set; }
    }
}
