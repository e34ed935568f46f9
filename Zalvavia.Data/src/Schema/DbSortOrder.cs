/*
 * Declares the two sort directions, ascending and descending.
 */
namespace Zalvavia.Data.Schema
{
  public enum DbSortOrder
  {
    Ascending,
    Descending
  }
}
