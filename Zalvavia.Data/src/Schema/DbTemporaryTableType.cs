/*
 * Declares non-temporary, session or transaction temporary table types.
 */
namespace Zalvavia.Data.Schema
{
  public enum DbTemporaryTableType
  {
    No,
    Session,
    Transaction
  }
}
