using System.Net.Http;

namespace Zalvavia.Api.Security;

/// <summary>
/// The innermost handler of the service clients: a plain <see cref="HttpClientHandler"/>.
/// </summary>
public class PrimaryHttpMessageHandlerFactory : IPrimaryHttpMessageHandlerFactory
{
    public HttpMessageHandler CreateHandler()
    {
        return new HttpClientHandler();
    }
}
