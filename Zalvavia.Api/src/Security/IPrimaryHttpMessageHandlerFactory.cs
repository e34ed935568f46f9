using System.Net.Http;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Supplies the innermost handler used by outgoing HTTP clients.
    /// </summary>
    public interface IPrimaryHttpMessageHandlerFactory
    {
        /// <summary>
        /// 建立 <see cref="HttpMessageHandler"/> 執行個體
        /// </summary>
        HttpMessageHandler CreateHandler();
    }
}
