/*
 * Enumerates command kinds, from transaction control and queries to single, batch, many and
 * cascade writes.
 */
namespace Zalvavia.Data.ORMapper
{
  public enum CommandInfo
  {
    BeginTran,
    CommitTran,
    RollbackTran,
    GetScalar,
    GetCount,
    Select,
    Insert,
    Update,
    Delete,
    DataSet,
    Command,
    BatchUpdate,
    BatchDelete,
    ManyInsert,
    ManyDelete,
    CascadeDelete
  }
}
