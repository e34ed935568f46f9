/*
 * Attribute pairing a discriminator key with a subtype; several may be placed on one class or
 * interface.
 */
using System;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class JsonInheritanceAttribute : System.Attribute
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
