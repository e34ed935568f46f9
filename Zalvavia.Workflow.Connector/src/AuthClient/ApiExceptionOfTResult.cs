using System;
using System.Collections.Generic;

namespace Zalvavia.CoreServices.API.AuthClient.v1
{
    /// <summary>
    /// A CoreServices answer outside 2xx whose body was read as <typeparamref name="TResult"/>.
    /// </summary>
    public class ApiException<TResult> : Client.v8.ApiException
    {
        public TResult Result { get; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result, Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
            Result = result;
        }
    }
}
