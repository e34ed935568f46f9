/*
 * Error details that carry only a title string.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class ProblemDetails
    {
        public string Title { get; set; }
    }
}
