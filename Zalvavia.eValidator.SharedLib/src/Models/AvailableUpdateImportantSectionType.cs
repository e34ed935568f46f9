/*
 * Lists three kinds of important update section, with explicit values 0 to 2.
 */
namespace Zalvavia.eValidator.SharedLib.Models;

public enum AvailableUpdateImportantSectionType
{
    General = 0,
    AgencyCompatibility = 1,
    SystemRequirements = 2,
}
