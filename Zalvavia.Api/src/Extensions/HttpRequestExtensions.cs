/*
 * Splits the Authorization header into scheme and parameter, and returns false when the header is
 * absent or has no second part.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Zalvavia.Api.Extensions;

public static class HttpRequestExtensions
{
    public static bool TryGetAuthorizationHeader(this HttpRequest request, out string scheme, out string parameter)
    {
        scheme = null;
        parameter = null;

        string header = request.Headers["Authorization"];

        if (header == null)
        {
            return false;
        }

        // Splits into at most two pieces: "Bearer abc def" gives scheme "Bearer" and parameter
        // "abc def", while "Bearer" alone gives one piece and fails.
        var parts = header.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length != 2)
        {
            return false;
        }

        scheme = parts[0];
        parameter = parts[1];

        return true;
    }
}
