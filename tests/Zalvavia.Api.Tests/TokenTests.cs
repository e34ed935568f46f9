/*
 * Tests internal access tokens end to end. Tokens are made by the impersonating provider from
 * fixed claims and read back by the validator or by the authentication handler registered with
 * AddZalvaviaAuthentication. The handler test also uses the shared listener, which answers the
 * closed-session lookup, so a token whose session id is in that list fails to authenticate.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Extensions;
using Zalvavia.Api.Security;
using static Zalvavia.Api.Tests.TestServices;

namespace Zalvavia.Api.Tests;

public class TokenTests
{
    /// <summary>
    /// Token for user 7 with role claim "2:Reviewer". The sessionId claim is spread in only when
    /// one is given, so a null gives a token without a session.
    /// </summary>
    private static string UserToken(InternalAccessTokenOptions options, string sessionId = null) =>
        new ImpersonatingAccessTokenProvider(Options.Create(options), new FixedClaims(
            [new Claim("userId", "7"), new Claim("role", "2:Reviewer"), .. sessionId == null ? Array.Empty<Claim>() : [new Claim("sessionId", sessionId)]])).GetToken(7);

    [Fact]
    public async Task Validator_ReadsTheClaimsUnderTheirShortNames()
    {
        // Provider and validator get separate option instances that hold the same shared
        // certificate.
        var principal = await new InternalAccessTokenValidator(Options.Create(TokenOptions())).ValidateAsync(UserToken(TokenOptions(), "s-1"));

        Assert.Equal(7, principal.Id());
        Assert.Equal(["Reviewer"], principal.RoleNames());
        Assert.Equal("s-1", principal.SessionId());
        Assert.True(principal.SessionExpires() > DateTimeOffset.UtcNow);
        Assert.Null(principal.FindFirst("iss"));
        Assert.Equal(ZalvaviaIdentity.AuthenticationType, principal.Identity!.AuthenticationType);
    }

    [Fact]
    public async Task Validator_RefusesForeignOrMalformedTokens()
    {
        var validator = new InternalAccessTokenValidator(Options.Create(TokenOptions()));

        // Three refusals: a token signed with a new certificate, one issued for audience Other,
        // and a string that is not a token. Each must yield null rather than an exception.
        Assert.Null(await validator.ValidateAsync(UserToken(TokenOptions(CreateCertificate()))));
        Assert.Null(await validator.ValidateAsync(UserToken(new InternalAccessTokenOptions { Audience = "Other", Certificate = TokenOptions().Certificate })));
        Assert.Null(await validator.ValidateAsync("not-a-token"));
    }

    [Fact]
    public void ImpersonatingProvider_ReusesTheTokenUntilMinLifeTimeIsLeft()
    {
        var provider = new ImpersonatingAccessTokenProvider(Options.Create(TokenOptions()), new FixedClaims(new Claim("userId", "7")));
        // With MinLifeTime at two hours, the test expects every call to mint a new token. With
        // default options the same instance comes back.
        var renewing = new ImpersonatingAccessTokenProvider(Options.Create(new InternalAccessTokenOptions { MinLifeTime = TimeSpan.FromHours(2), Certificate = TokenOptions().Certificate }), new FixedClaims(new Claim("userId", "7")));

        // Assert.Same checks reference identity, so a newly built but equal string would fail this
        // check.
        Assert.Same(provider.GetToken(7), provider.GetToken(7));
        Assert.NotSame(renewing.GetToken(7), renewing.GetToken(7));
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("s-open", true)]
    [InlineData("s-closed", false)]
    public async Task AuthenticationHandler_RefusesClosedSessions(string? sessionId, bool succeeds)
    {
        // Answer replaces the queue, so each theory case starts from this single answer listing
        // "s-closed".
        Services.Answer("/api/system/v1/Session/GetClosedSessionIds", (200, """["s-closed"]"""));
        using var provider = Build(null, services => services.AddZalvaviaAuthentication());
        var context = new DefaultHttpContext { RequestServices = provider };
        // The header is the scheme "Zalvavia", a space, then the raw token.
        context.Request.Headers.Authorization = "Zalvavia " + UserToken(TokenOptions(), sessionId);

        var result = await context.AuthenticateAsync(ZalvaviaIdentity.AuthenticationType);

        Assert.Equal(succeeds, result.Succeeded);
        // On failure Principal is null, so the null-conditional comparison is false, which matches
        // succeeds being false.
        Assert.Equal(succeeds, result.Principal?.Id() == 7);
    }
}
