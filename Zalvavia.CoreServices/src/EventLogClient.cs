/*
 * Sends event log entries to the CoreServices API. The three public methods differ only in the
 * severity they pass to Log, which builds one EventLogCreateDto and posts it synchronously.
 */
using System.Collections.Generic;
using System.Net.Http;
using Zalvavia.CoreServices.API.Client.v8;

namespace Zalvavia.CoreServices
{
    public class EventLogClient : IEventLogLogger
    {
        public const string ServiceName = "CoreServices";

        private readonly ICoreServicesClient _client;

        public EventLogClient(HttpClient httpClient)
        {
            _client = new CoreServicesClient(httpClient);
        }

        public void LogInfo(int userId, string code, Dictionary<string, string>? parameters = null)
        {
            Log(EventSeverityDto.Info, userId, code, parameters);
        }

        public void LogWarning(int userId, string code, Dictionary<string, string>? parameters = null)
        {
            Log(EventSeverityDto.Warning, userId, code, parameters);
        }

        public void LogError(int userId, string code, Dictionary<string, string>? parameters = null)
        {
            Log(EventSeverityDto.Error, userId, code, parameters);
        }

        /// <summary>
        /// Wait blocks the caller until the post completes, so logging is not fire-and-forget and a
        /// failed request surfaces here as an AggregateException. A null parameters dictionary is
        /// sent as is.
        /// </summary>
        private void Log(EventSeverityDto severity, int userId, string code, Dictionary<string, string>? parameters)
        {
            _client.EventLog_PostAsync(new EventLogCreateDto
            {
                UserId = userId,
                EventCode = code,
                Parameters = parameters,
                Severity = severity
            }).Wait();
        }
    }
}
