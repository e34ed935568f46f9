using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zalvavia.ServiceClients;

namespace Zalvavia.CoreServices.API.AuthClient.v1
{
    /// <summary>
    /// HTTP client of the CoreServices authentication API v1. Routes: each operation
    /// Tag_OperationAsync is sent to "api/v1/Tag/Operation" below the HttpClient's base address
    /// (BasicAuth_LoginAsync: POST "api/v1/BasicAuth/Login" with the login as JSON; Session_LogoutAsync:
    /// GET "api/v1/Session/Logout"). A refused login (412 Precondition Failed) is thrown as
    /// <see cref="ApiException{TResult}"/> of <see cref="PreconditionFaultDto"/>, any other status
    /// outside 2xx as the CoreServices ApiException.
    /// </summary>
    public class AuthenticationServicesClient : IAuthenticationServicesClient
    {
        private readonly HttpClient _httpClient;

        public AuthenticationServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task BasicAuth_LoginAsync(PasswordLoginDto login, CancellationToken cancellationToken = default) => Send(cancellationToken, login);

        public Task Session_LogoutAsync(CancellationToken cancellationToken = default) => Send(cancellationToken);

        private async Task Send(CancellationToken cancellationToken, object body = null, [CallerMemberName] string operation = "")
        {
            using var response = await ServiceRequest.SendAsync(_httpClient, null, "api/v1/", operation, null, body, Error, cancellationToken).ConfigureAwait(false);
        }

        private static System.Exception Error(int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, string mediaType)
        {
            var message = $"The HTTP status code of the response was not expected ({statusCode}).";
            return statusCode == 412
                ? new ApiException<PreconditionFaultDto>(message, statusCode, response, headers, JsonConvert.DeserializeObject<PreconditionFaultDto>(response, ServiceRequest.Settings), null)
                : new Client.v8.ApiException(message, statusCode, response, headers, null);
        }
    }
}
