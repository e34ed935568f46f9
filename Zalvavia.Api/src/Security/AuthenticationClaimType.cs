/*
 * Holds the string keys used as claim types for an authenticated user's identity, covering user,
 * session, authentication, licensing and locale details.
 */
namespace Zalvavia.Api.Security;

public static class AuthenticationClaimType
{
    /// <summary>
    /// Claims are matched by these values, not the constant names, so editing a value changes the
    /// key that producers and readers must share.
    /// </summary>
    public const string RemoteAddress = "remoteAddress";
    public const string UserId = "userId";
    public const string UserName = "userName";
    public const string Email = "email";
    public const string Department = "department";
    public const string Group = "group";
    public const string Role = "role";
    public const string FunctionCodes = "functionCodes";
    public const string SessionId = "sessionId";
    public const string SessionTimeout = "sessionTimeout";
    public const string SessionExpires = "sessionExpires";
    public const string CanChangePassword = "canChangePassword";
    public const string AuthenticationType = "authType";
    public const string AuthenticationProvider = "authProvider";
    public const string License = "license";
    /// <summary>
    /// Several values differ from their names, such as "language", "region" and "authType".
    /// </summary>
    public const string UiLanguage = "language";
    public const string RegionalFormat = "region";
    public const string PrimaryTimezone = "primaryTimezone";
    public const string SecondaryTimezones = "secondaryTimezones";
}
