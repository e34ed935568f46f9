using System;

namespace Zalvavia.docuBridge
{
    /// <summary>
    /// Thrown by the docuBridge service clients when the service answers with a status code the
    /// operation does not expect; the message carries the status and the response body.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode, string response)
            : base($"{message}\n\nStatus: {statusCode}\nResponse: \n{response}")
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}
