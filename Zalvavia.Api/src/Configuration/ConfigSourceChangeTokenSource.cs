/*
 * Turns the Changed event of a config source into an options change token, so options monitors
 * rebuild TOptions when that source reports a change. If the container has no source for TOptions,
 * nothing is subscribed and the token never fires.
 */
using System.Threading;
using Zalvavia.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Zalvavia.Api.Configuration;

public class ConfigSourceChangeTokenSource<TOptions> : IOptionsChangeTokenSource<TOptions>
{
    public string Name { get; set; }

    private ConfigurationReloadToken _reloadToken = new ConfigurationReloadToken();

    public ConfigSourceChangeTokenSource(IConfigContainer container)
    {
        if (container.TryGetSource<TOptions>(out var source))
        {
            source.Changed += (s, e) =>
            {
                OnReload();
            };
        }
    }

    public IChangeToken GetChangeToken()
    {
        return _reloadToken;
    }

    private void OnReload()
    {
        // The fresh token is swapped in before the old one fires, so listeners that re-subscribe
        // inside the callback get an unfired token and still see the next change.
        var previousToken = Interlocked.Exchange(ref _reloadToken, new ConfigurationReloadToken());
        previousToken.OnReload();
    }
}
