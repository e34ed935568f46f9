using System.Net.Http;

namespace Zalvavia.SubmissionValidationServices.API.Client.v6
{
    /// <summary>
    /// HTTP client of the SubmissionValidationServices over the HttpClient it is given (base
    /// address and credentials are set on it).
    /// </summary>
    public class SubmissionValidationServicesClient : ISubmissionValidationServicesClient
    {
        private readonly HttpClient _httpClient;

        public SubmissionValidationServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }
    }
}
