/*
 * Gives extensions read access to the engine licence by forwarding each member to the wrapped
 * licence; it keeps no state of its own.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class LicenseAdapter : ILicense
    {
        private readonly Licensing.ILicense _license;
        public bool IsSolutionLicense => _license.IsSolutionLicense;
        public LicenseAdapter(Licensing.ILicense license)
        {
            _license = license;
        }

        public IReadOnlyDictionary<string, string> GetLicenseValues()
            => _license.GetLicenseValues();

        /// <summary>
        /// The default value is forwarded unchanged, and the wrapped licence decides what is
        /// returned for a missing key.
        /// </summary>
        public string GetLicenseValue(string key, string defaultValue = null)
            => _license.GetLicenseValue(key, defaultValue);
    }
}
