using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zalvavia.ServiceClients;

namespace Zalvavia.JobManagementServices.API.Client.v5
{
    /// <summary>
    /// A JobManagementServices answer with a status outside 2xx: the status, the body text and the
    /// headers.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }
        public string Response { get; }
        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }

        /// <summary>
        /// An answer of type application/problem+json (e.g. 422 for configuration data that is not
        /// valid) is thrown as <see cref="ApiException{TResult}"/> of <see cref="ProblemDetails"/>.
        /// </summary>
        internal static Exception Create(int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, string mediaType)
        {
            var message = $"The HTTP status code of the response was not expected ({statusCode}).";
            return mediaType == "application/problem+json"
                ? new ApiException<ProblemDetails>(message, statusCode, response, headers, JsonConvert.DeserializeObject<ProblemDetails>(response, ServiceRequest.Settings), null)
                : new ApiException(message, statusCode, response, headers, null);
        }
    }
}
