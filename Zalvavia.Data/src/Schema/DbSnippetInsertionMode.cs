/*
 * Declares snippet insertion modes: Before, After or Replace.
 */
namespace Zalvavia.Data.Schema
{
  public enum DbSnippetInsertionMode
  {
    Before,
    After,
    Replace
  }
}
