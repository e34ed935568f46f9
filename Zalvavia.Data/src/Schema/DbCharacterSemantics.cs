/*
 * Declares two character semantics choices: Byte or Char.
 */
namespace Zalvavia.Data.Schema
{
  public enum DbCharacterSemantics
  {
    Byte,
    Char
  }
}
