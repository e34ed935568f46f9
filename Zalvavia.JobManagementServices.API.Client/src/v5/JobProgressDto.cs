/*
 * A job's progress as a current count out of a total, with a message.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobProgressDto
    {
        public int Current { get; set; }
        public int Total { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Nests a further progress of the same shape, so progress can form a chain.
        /// </summary>
        public JobProgressDto InnerProgress { get; set; }
    }
}
