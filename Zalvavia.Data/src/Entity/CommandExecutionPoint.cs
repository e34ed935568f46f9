/*
 * Declares whether a command runs before or after the entities.
 */
namespace Zalvavia.Data.Entity
{
  public enum CommandExecutionPoint
  {
    BeforeEntities,
    AfterEntities
  }
}
