/*
 * Carries one validation rule: a regular expression and its error message.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class AttributeValidationRuleDTO
    {
        public string RegEx { get; set; }

        public string ErrorMessage { get; set; }

        public string Id { get; set; }
    }
}
