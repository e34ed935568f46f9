/*
 * Print layout for a part or node: page inserts, header, footer, margins, and flags that say which
 * of these are defined per section or per page.
 */
using System.Collections.ObjectModel;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class PrintSettingsDTO
    {
        private Collection<PageInsertDTO> _PageInserts;
        public Collection<PageInsertDTO> PageInserts
        {
            // The collection is created and stored on first read, so callers can add inserts
            // without assigning one first. Assigning null resets it.
            get { return _PageInserts ?? (_PageInserts = new Collection<PageInsertDTO>()); }
            set { _PageInserts = value; }
        }

        /// <summary>
        /// Header, Footer and Margins have no defaults and are null until set.
        /// </summary>
        public HeaderFooterDTO Header { get; set; }

        public HeaderFooterDTO Footer { get; set; }

        public MarginsDTO Margins { get; set; }

        public bool HeaderAndFooterPortrait { get; set; }

        public bool NoHeaderAndFooter { get; set; }

        public bool IndividualPageInsertDefined { get; set; }

        public bool SectionPageInsertsDefined { get; set; }

        public bool SectionHeaderAndFooterDefined { get; set; }
    }
}
