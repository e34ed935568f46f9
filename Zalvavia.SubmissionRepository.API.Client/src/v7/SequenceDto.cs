namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// A sequence of an application: its folder, the folder it is grouped under, whether it is the
    /// master, and the states of the actions run on it.
    /// </summary>
    public class SequenceDto
    {
        public string Folder { get; set; }

        public string ParentLocation { get; set; }

        public bool IsMaster { get; set; }

        public ActionsSummaryDto ActionsSummary { get; set; }
    }
}
