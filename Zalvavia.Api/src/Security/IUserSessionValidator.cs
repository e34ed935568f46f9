/*
 * Asynchronously reports whether the session with a given id is still valid.
 */
using System.Threading.Tasks;

namespace Zalvavia.Api.Security
{
    public interface IUserSessionValidator
    {
        /// <summary>
        /// 驗證使用者的工作階段是否仍然有效
        /// </summary>
        Task<bool> ValidateAsync(string sessionId);
    }
}
