/*
 * Declares dump enumerations: actions grouped into state, progress and error changes, a read or
 * write mode, and internal file section markers with fixed numbers.
 */
using System.IO.Compression;

using Zalvavia.Data.Logging;
using Zalvavia.Data.ORMapper;
using Zalvavia.Data.Providers;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data
{
  public enum DbDumpAction
  {
    // state changes
    Prepare,
    ReadSchema,
    PurgeSchema,
    PrepareSchema,
    FinalizeSchema,
    // progress changes
    CreateDump,
    RestoreDump,
    // result changes
    Error
  }

  public enum DbDumpMode
  {
    Read,
    Write
  }

  enum DbDumpFileDataType
  {
    Schema = 10,
    Data = 20,
    Terminator = 99
  }
}
