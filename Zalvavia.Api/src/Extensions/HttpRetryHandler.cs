/*
 * Wraps outgoing HttpClient calls in a Polly retry policy built once from ServiceRetryOptions.
 * HttpRequestException and the configured status codes are retried after jittered back-off delays.
 * SendCoreAsync stores the request method and URI in the Polly context on each attempt. The retry
 * callback reads them back and logs a warning before each wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalvavia.Api.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Http;
using Polly;
using Polly.Contrib.WaitAndRetry;

namespace Zalvavia.Api.Extensions;

public class HttpRetryHandler : PolicyHttpMessageHandler
{
    /// <summary>
    /// Context keys are shared by SendCoreAsync, which writes them, and OnHttpRetry, which reads
    /// them.
    /// </summary>
    private const string RequestUriKey = "RequestUri";
    private const string RequestMethodKey = "RequestMethod";

    public HttpRetryHandler(IOptions<ServiceRetryOptions> options, ILogger<HttpRetryHandler> logger) :
        base(ToPolicy(options.Value, logger)) { }

    private static IAsyncPolicy<HttpResponseMessage> ToPolicy(ServiceRetryOptions options, ILogger logger)
    {
        var policy = Policy<HttpResponseMessage>.Handle<HttpRequestException>();

        // With an empty HandledResultCodes list, only HttpRequestException triggers a retry, and
        // any HTTP response, including an error status, is returned as it is.
        var codes = new HashSet<int>(options.HandledResultCodes);

        if (codes.Any())
        {
#pragma warning disable PH_S021
            policy.OrResult(response => codes.Contains((int) response.StatusCode));
#pragma warning restore PH_S021
        }

        // Produces RetryCount delays, with the first one around MedianFirstRetryDelay
        // milliseconds; with FastFirst set, the first retry happens immediately.
        return policy.WaitAndRetryAsync(
            Backoff.DecorrelatedJitterBackoffV2(TimeSpan.FromMilliseconds(options.MedianFirstRetryDelay), options.RetryCount, fastFirst: options.FastFirst),
            (result, timeSpan, retryCount, context) => OnHttpRetry(result, timeSpan, retryCount, context, logger));
    }

    protected override Task<HttpResponseMessage> SendCoreAsync(HttpRequestMessage request, Context context, CancellationToken cancellationToken)
    {
        context[RequestMethodKey] = request.Method;
        context[RequestUriKey] = request.RequestUri;

        return base.SendCoreAsync(request, context, cancellationToken);
    }

    private static void OnHttpRetry(DelegateResult<HttpResponseMessage> result, TimeSpan timeSpan, int retryCount, Context context, ILogger logger)
    {
        // A missing or null context entry is logged as "?".
        var requestMethod = (context.TryGetValue(RequestMethodKey, out var requestMethodValue) ? requestMethodValue?.ToString() : null) ?? "?";
        var requestUri = (context.TryGetValue(RequestUriKey, out var requestUriValue) ? requestUriValue?.ToString() : null) ?? "?";

        // A null Result means the attempt threw HttpRequestException rather than returning a
        // handled status code.
        if (result.Result != null)
        {
            logger.LogWarning($"Request {requestMethod} {requestUri} failed with {result.Result.StatusCode}. Waiting {timeSpan} before next retry. Retry attempt {retryCount}");
        }
        else
        {
            logger.LogWarning($"Request {requestMethod} {requestUri} failed because of network failure. Waiting {timeSpan} before next retry. Retry attempt {retryCount}");
        }
    }
}
