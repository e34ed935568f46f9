using System;
using System.Collections.Generic;

namespace Zalvavia.JobManagementServices.API.Client.v5
{
    /// <summary>
    /// An <see cref="ApiException"/> whose body was read as <typeparamref name="TResult"/>.
    /// </summary>
    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result, Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
            Result = result;
        }
    }
}
