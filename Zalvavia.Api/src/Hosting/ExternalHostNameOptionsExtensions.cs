/*
 * Decides whether a redirect target may be followed. It accepts any string when checks are
 * disabled, and otherwise only absolute https URLs on the same host and port as BaseUrl.
 */
using System;
using static System.UriKind;
using static System.StringComparison;
using static System.Uri;

namespace Zalvavia.Api.Hosting;

public static class ExternalHostNameOptionsExtensions
{
    public static bool CheckRedirectUrl(this ExternalHostNameOptions options, string uriString)
    {
        if (options == null)
            throw new ArgumentNullException(nameof(options));

        if (options.DisableRedirectChecks)
            return true;

        return !string.IsNullOrEmpty(uriString) &&
               Uri.TryCreate(uriString, Absolute, out var redirUri) &&
               redirUri.Scheme.Equals(UriSchemeHttps, OrdinalIgnoreCase) &&
               redirUri.Host.Equals(options.BaseUrl.Host, OrdinalIgnoreCase) &&
               redirUri.Port == options.BaseUrl.Port;
    }
}
