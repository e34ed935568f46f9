namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// Criteria of an item search in a view: a condition (e.g. &lt;condition key='4XI' op='IN'
    /// value='...' /&gt;), or the item whose descendants are listed, or the id of a partial result
    /// whose next page is fetched.
    /// </summary>
    public class FindItemCriteriaDTO
    {
        public string Condition { get; set; }

        public string StartId { get; set; }

        public string ResultId { get; set; }
    }
}
