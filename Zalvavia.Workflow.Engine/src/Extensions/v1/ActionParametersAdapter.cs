/*
 * Exposes the wrapped action parameters to extensions through the v1 contract interface, and every
 * member passes its call and arguments straight to the wrapped object.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class ActionParametersAdapter : ExtensionContracts.v1.IActionParameters
    {
        private readonly IActionParameters _baseParameters;

        /// <summary>
        /// ModParams is handed back without an adapter, so the wrapped object's value must already
        /// satisfy the contract type.
        /// </summary>
        public ExtensionContracts.v1.IModParameters ModParams => this._baseParameters.ModParams;

        public IEnumerable<string> Names => this._baseParameters.Names;

        public ActionParametersAdapter(IActionParameters baseParameters)
        {
            _baseParameters = baseParameters;
        }

        /// <summary>
        /// The fallback for legacy profiles is passed through as given, null by default, and the
        /// wrapped object decides when it applies.
        /// </summary>
        public string GetParameter(string name, string valueForLegacyProfiles = null)
            => _baseParameters.GetParameter(name, valueForLegacyProfiles);

        public string GetParameterResolved(string name, bool isRegexScope)
            => _baseParameters.GetParameterResolved(name, isRegexScope);

        public string GetParameterResolved(string name, bool isRegexScope, string valueForLegacyProfiles)
            => _baseParameters.GetParameterResolved(name, isRegexScope, valueForLegacyProfiles);

        public object? GetParameterRaw(string name, object? valueForLegacyProfiles = null)
            => _baseParameters.GetParameterRaw(name, valueForLegacyProfiles);
    }
}
