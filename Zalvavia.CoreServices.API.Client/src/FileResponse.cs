using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Zalvavia.ServiceClients;

namespace Zalvavia.CoreServices.API.Client.v8
{
    /// <summary>
    /// A file answer: its stream stays open with the response until the FileResponse is disposed.
    /// </summary>
    public class FileResponse : IDisposable
    {
        private readonly HttpResponseMessage _response;

        public int StatusCode { get; }
        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; }
        public Stream Stream { get; }

        internal FileResponse(HttpResponseMessage response)
        {
            _response = response;
            StatusCode = (int)response.StatusCode;
            Headers = ServiceRequest.Headers(response);
            Stream = response.Content.ReadAsStream();
        }

        public void Dispose()
        {
            Stream.Dispose();
            _response.Dispose();
        }
    }
}
