/*
 * Plain data record for one context of use within a submission unit. Its keyword and replace lists
 * start empty rather than null, so callers can enumerate them at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
    public class ContextOfUse
    {
        public long SubmissionUnitIdFk { get; set; }

        public long Id { get; set; }

        public string IdRoot { get; set; }
        
        public string IdExtension { get; set; }

        public string Code { get; set; }

        public string StatusCode { get; set; }
        
        public string DocumentReferenceIdRoot { get; set; }

        public string DocumentReferenceIdExtension { get; set; }
        
        public string PriorityNumber { get; set; }

        public bool IsUpdate { get; set; }

        public IList<ContextOfUseKeyword> Keywords { get; set; } = new List<ContextOfUseKeyword>();

        /// <summary>
        /// Joins the keyword codes with commas and no spaces, in list order. For example, codes A
        /// then B give "A,B", and B then A give a different string. An empty list gives an empty
        /// string, and a null code adds an empty part.
        /// </summary>
        public string GetKeywordIdentifier()
        {
            return string.Join(",", Keywords.Select(keyword => keyword.Code));
        }

        public IList<ContextOfUseReplace> Replaces { get; set; } = new List<ContextOfUseReplace>();
    }
}
