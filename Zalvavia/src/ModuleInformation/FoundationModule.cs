/*
 * Exposes a single underscore as this type's constant module code.
 */
namespace Zalvavia.ModuleInformation;

public class FoundationModule
{
    public const string Code = "_";
}
