/*
 * Declares schema object kinds as bit flags, each a distinct power of two, so kinds combine with
 * bitwise OR.
 */
using System;

namespace Zalvavia.Data.Schema
{
  [Flags]
  public enum DbSchemaObjectType
  {
    /// <summary>
    /// Being zero, Schema sets no bit, so All cannot include it and HasFlag(Schema) is always true.
    /// </summary>
    Schema = 0,
    Table = 1,
    PrimaryKey = 2,
    Index = 4,
    Function = 8,
    Procedure = 16,
    Trigger = 32,
    DefaultRecord = 64,
    Sequence = 128,
    TableColumn = 256,
    IndexColumn = 512,
    TypeDef = 1024,
    SchemaDependency = 2048,
    ObjectPermission = 4096,
    PostCreationStatements = 8192,
    View = 16384,
    ForeignKey = 32768,
    ForeignKeyColumn = 65536,
    PreCreationStatements = 131072,

    // combined
    All = Table | PrimaryKey | Index | Function | Procedure | Trigger | DefaultRecord | Sequence | TableColumn | IndexColumn |
    TypeDef | SchemaDependency | ObjectPermission | PostCreationStatements | View | ForeignKey | ForeignKeyColumn |
    PreCreationStatements,
  }
}
