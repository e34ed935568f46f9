namespace Zalvavia.Api.Security
{
    /// <summary>
    /// Issues the token services use to call each other.
    /// </summary>
    public interface IInternalAccessTokenProvider
    {
        /// <summary>
        /// 取得服務專用存取令牌，配合 <see cref="ZalvaviaApiOptions.InternalAccessTokenSigningKey"/>
        /// </summary>
        string GetToken();
    }
}
