using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Extensions;
using Zalvavia.Api.Hosting;

namespace Zalvavia.Api.Security;

/// <summary>
/// Makes clients that call the service at the base address as a given user: each request carries
/// "Authorization: Zalvavia &lt;token&gt;" and is retried like the typed clients. The
/// implementation needs a constructor taking the <see cref="HttpClient"/>.
/// </summary>
public class SystemClientFactory<TClient, TImplementation> : ISystemClientFactory<TClient>
    where TImplementation : class, TClient
{
    private readonly HttpMessageHandler _primaryHandler;
    private readonly IOptions<ServiceRetryOptions> _retryOptions;
    private readonly ILogger<HttpRetryHandler> _retryLogger;
    private readonly IImpersonatingAccessTokenProvider _tokenProvider;
    private readonly Uri _baseAddress;

    public SystemClientFactory(IPrimaryHttpMessageHandlerFactory handlerFactory, IOptions<ServiceRetryOptions> retryOptions, ILogger<HttpRetryHandler> retryLogger,
        IImpersonatingAccessTokenProvider tokenProvider, Uri baseAddress)
    {
        // One primary handler for all clients of this factory, so connections are pooled.
        _primaryHandler = handlerFactory.CreateHandler();
        _retryOptions = retryOptions;
        _retryLogger = retryLogger;
        _tokenProvider = tokenProvider;
        _baseAddress = baseAddress;
    }

    public TClient Create(int userId, TimeSpan? timeout = default)
    {
        return Create(_tokenProvider.GetToken(userId), timeout);
    }

    public TClient Create(string token, TimeSpan? timeout = default)
    {
        var retryHandler = new HttpRetryHandler(_retryOptions, _retryLogger) { InnerHandler = _primaryHandler };
        var httpClient = new HttpClient(retryHandler, false) { BaseAddress = _baseAddress };

        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(ZalvaviaAuthHeader.AuthType, token);

        if (timeout != null)
        {
            httpClient.Timeout = timeout.Value;
        }

        return (TClient)Activator.CreateInstance(typeof(TImplementation), httpClient);
    }
}
