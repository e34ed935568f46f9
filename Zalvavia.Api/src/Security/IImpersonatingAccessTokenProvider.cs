/*
 * Issues an access token that impersonates the account with a given user id.
 */
namespace Zalvavia.Api.Security
{
    public interface IImpersonatingAccessTokenProvider
    {
        /// <summary>
        /// 取得模擬特定帳號存取令牌
        /// </summary>
        string GetToken(int userId);
    }
}
