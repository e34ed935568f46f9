using System;
using System.Collections.Generic;

namespace Zalvavia.CoreServices.API.Client.v8
{
    /// <summary>
    /// A CoreServices answer with a status outside 2xx: the status, the body text and the headers.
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

        internal static Exception Create(int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, string mediaType)
        {
            return new ApiException($"The HTTP status code of the response was not expected ({statusCode}).", statusCode, response, headers, null);
        }
    }
}
