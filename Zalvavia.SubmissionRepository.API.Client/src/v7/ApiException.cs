/*
 * Exception that carries the HTTP status code of a failed call; Create is the factory the v7
 * client hands to ServiceRequest.SendAsync to build it from the answer.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Thrown when the SubmissionRepository service answers with a status outside 2xx.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }

        public ApiException(string message, int statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// The message is built from only the status and the body, e.g. 404 with body "x" gives
        /// "...not expected (404)." then a newline and "x".
        /// </summary>
        internal static Exception Create(int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, string mediaType)
        {
            return new ApiException($"The HTTP status code of the response was not expected ({statusCode}).\n{response}", statusCode);
        }
    }
}
