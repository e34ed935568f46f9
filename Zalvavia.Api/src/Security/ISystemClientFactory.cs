using System;

namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Covariant, so a factory of a derived client type can be used where a base client type is
    /// expected.
    /// </summary>
    public interface ISystemClientFactory<out TClient>
    {
        /// <summary>
        /// 產生 system client 實作
        /// </summary>
        TClient Create(int userId, TimeSpan? timeout = default);

        /// <summary>
        /// 使用指定的 JWT token 產生 system client 實作
        /// </summary>
        TClient Create(string token, TimeSpan? timeout = default);
    }
}
