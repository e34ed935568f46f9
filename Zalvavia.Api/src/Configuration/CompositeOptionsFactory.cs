/*
 * Builds options objects from the shared config container when it holds the requested type, and
 * otherwise falls back to the default construction of the standard factory. Either way, the
 * inherited Create step then runs the registered configure, post-configure and validation steps on
 * the instance returned here.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Configuration;

public class CompositeOptionsFactory<TOptions> : OptionsFactory<TOptions> where TOptions : class, new()
{
    private readonly IConfigContainer _configContainer;

    public CompositeOptionsFactory(IConfigContainer configContainer, IEnumerable<IConfigureOptions<TOptions>> setups,
        IEnumerable<IPostConfigureOptions<TOptions>> postConfigures)
        : base(setups, postConfigures)
    {
        _configContainer = configContainer;
    }

    public CompositeOptionsFactory(IConfigContainer configContainer, IEnumerable<IConfigureOptions<TOptions>> setups,
        IEnumerable<IPostConfigureOptions<TOptions>> postConfigures, IEnumerable<IValidateOptions<TOptions>> validations)
        : base(setups, postConfigures, validations)
    {
        _configContainer = configContainer;
    }

    protected override TOptions CreateInstance(string name)
    {
        // Contains checks only the type, and the name is used only by Get, so every named instance
        // of a type known to the container is built by the container.
        if (!_configContainer.Contains<TOptions>())
        {
            return base.CreateInstance(name);
        }

        return _configContainer.Get<TOptions>(name);
    }
}
