/*
 * Declares provider-specific schema hooks: writing and reading a schema version through connection
 * settings, building migration script text with a header, a source-to-target version check and a
 * version update, and listing statements for before and after creation.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Zalvavia.Data.Schema
{
  public interface IDbSchemaSpecifics
  {
    void WriteVersionToDb( ConnectionStringSettings css, string schemaName, Version schemaVersion );
    Version ReadVersionFromDb( ConnectionStringSettings css, string schemaName );

    string GetScriptHeadline();
    string GetMigrationScriptHeader( DbProvider provider );
    string GetMigrationScriptVersionCheck( DbProvider provider, string schemaName, Version sourceVersion, Version targetVersion );
    string GetMigrationScriptVersionUpdate( DbProvider provider, string schemaName, Version targetVersion );

    IEnumerable<string> PreCreationStatements( DbProvider provider, string schemaName );
    IEnumerable<string> PostCreationStatements( DbProvider provider, string schemaName );
  }
}
