/*
 * Attribute that pairs a discriminator key with a concrete subtype. AllowMultiple lets one base
 * class carry one entry per subtype, as NodeAndBookmarkBaseDTO does.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class JsonInheritanceAttribute : Attribute
    {
        public JsonInheritanceAttribute(string key, Type type)
        {
            Key = key;
            Type = type;
        }

        public string Key { get; }

        public Type Type { get; }
    }
}
