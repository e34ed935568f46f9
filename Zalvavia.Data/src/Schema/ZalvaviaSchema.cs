/*
 * Supplies the version bookkeeping and fixed SQL text used around schema creation and migration
 * scripts for MsSql, Oracle and Postgres. The schema version is stored as four integer rows,
 * VERSION_0 to VERSION_3, in the schema's DB_SETTINGS table: ReadVersionFromDb and
 * WriteVersionToDb read and write them directly, while the migration methods emit script text that
 * checks and updates the same rows. A single instance is exposed through the static Specifics
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;

namespace Zalvavia.Data.Schema
{
    public class ZalvaviaSchema : IDbSchemaSpecifics
    {
        #region Singleton Methodes

        /// <summary>
        /// Set once by the static constructor; callers reach this class through the interface.
        /// </summary>
        public static IDbSchemaSpecifics Specifics { get; private set; }

        static ZalvaviaSchema()
        {
            Specifics = new ZalvaviaSchema();
        }

        private ZalvaviaSchema()
        {
        }

        #endregion

        /// <summary>
        /// Rebuilds the version from the four VERSION_n rows. Any failure, such as a missing table
        /// or a non-numeric value, falls to the catch; only the "dbo" schema then gets the older
        /// registry lookup, and otherwise null is returned.
        /// </summary>
        public System.Version ReadVersionFromDb(ConnectionStringSettings css, string schemaName)
        {
            DbConnector conn = new DbConnector(css);

            try
            {
                // {0} is the schema name and {1} the version part index 0 to 3.
                string sql = "SELECT [nValue] FROM [{0}].[DB_SETTINGS] WHERE [sKey] = 'VERSION_{1}'";

                return new Version(
                    int.Parse(conn.GetScalarValue(string.Format(sql, schemaName, 0)).ToString()),
                    int.Parse(conn.GetScalarValue(string.Format(sql, schemaName, 1)).ToString()),
                    int.Parse(conn.GetScalarValue(string.Format(sql, schemaName, 2)).ToString()),
                    int.Parse(conn.GetScalarValue(string.Format(sql, schemaName, 3)).ToString()));
            }
            catch
            {
                if (schemaName.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {
                    /* in *very* old ZALVAVIA-Life versions we only had the DBO-schema with the 
                     * table [TSYS_DBREGISTRY] and we had no table [DB_SETTINGS] 
                     */
                    try
                    {
                        // Takes the second space-separated word as a dotted version and pads it
                        // with zeros: "V 5.2" gives 5, 2 and then zeros, so the first four give
                        // 5.2.0.0.
                        int[] version = conn.GetScalarValue("SELECT [TSYS_DBREGISTRY_VALUE_STR] FROM [dbo].[TSYS_DBREGISTRY] WHERE [TSYS_DBREGISTRY_KEY] = 'DBVERSION'").
                                             ToString().Split(' ')[1].Split('.').Select(i => int.Parse(i)).Concat(Enumerable.Repeat(0, 4)).ToArray();

                        return new Version(version[0], version[1], version[2], version[3]);
                    }
                    catch
                    { }
                }

            }

            // Reached when both lookups failed.
            return null;
        }

        /// <summary>
        /// Writes each of the four version parts as its own row, updating existing rows and
        /// inserting missing ones.
        /// </summary>
        public void WriteVersionToDb(ConnectionStringSettings css, string schemaName, System.Version version)
        {
            DbConnector conn = new DbConnector(css);

            // Version.Build and Revision are -1 when not set, and are then written as 0.
            int[] values = new int[] { version.Major, version.Minor, Math.Max(0, version.Build), Math.Max(0, version.Revision) };

            for (int i = 0; i < values.Length; i++)
            {
                // Only a count of exactly "1" leads to UPDATE; any other count leads to INSERT.
                string sql = "1".Equals(conn.GetScalarValue(string.Format("SELECT COUNT(0) FROM [{0}].[DB_SETTINGS] WHERE [sKey] = 'VERSION_{1}'", schemaName, i)).ToString()) ?
                             string.Format("UPDATE [{0}].[DB_SETTINGS] SET [nValue] = {2} WHERE [sKey] = 'VERSION_{1}'", schemaName, i, values[i]) :
                             string.Format("INSERT INTO [{0}].[DB_SETTINGS] ([sKey], [nValue]) VALUES ('VERSION_{1}', {2})", schemaName, i, values[i]);

                conn.ExecuteCommand(sql);
            }
        }

        public string GetScriptHeadline()
        {
            return "ZALVAVIA Life Sciences Group";
        }
        
        /// <summary>
        /// Only MsSql gets a banner, because the version check below uses SQLCMD directives; other
        /// providers get an empty string.
        /// </summary>
        public string GetMigrationScriptHeader(DbProvider provider)
        {
            StringBuilder script = new StringBuilder();

            if(provider == DbProvider.MsSql)
            {
                script.AppendLine("--");
                script.AppendLine("-- " + new string('!', 80));
                script.AppendLine("-- " + new string('!', 80));
                script.AppendLine("--");
                script.AppendLine("-- !!! THIS SCRIPT MUST BE EXECUTED IN SQLCMD MODE !!!");
                script.AppendLine("--");
                script.AppendLine("-- " + new string('!', 80));
                script.AppendLine("-- " + new string('!', 80));
                script.AppendLine("--");
            }

            return script.ToString();
        }

        /// <summary>
        /// Emits provider-specific script text that reads the four VERSION_n rows, joins them with
        /// dots and stops the script unless the result equals sourceVersion's text. Providers other
        /// than the three handled get only the surrounding blank lines and marker.
        /// </summary>
        public string GetMigrationScriptVersionCheck(DbProvider provider, string schemaName, Version sourceVersion, Version targetVersion)
        {
            StringBuilder script = new StringBuilder();

            script.AppendLine();
            script.AppendLine();
            // Uses the same "--->" prefix that DbScriptSnippetParser recognizes; that parser
            // treats it as an ordinary line because it is not a SNIPPET tag.
            script.AppendLine("---> IGNORE");

            switch (provider)
            {
                case DbProvider.MsSql:
                    script.AppendLine();
                    // SQLCMD directive so the RAISERROR below ends the whole run, not just the
                    // current batch.
                    script.AppendLine(":ON Error EXIT");
                    script.AppendLine();
                    script.AppendLine("DECLARE @DbVersion varchar(100);");
                    script.AppendLine("SELECT @DbVersion =");
                    script.AppendLine($"\t(SELECT CAST([nValue] AS VARCHAR) FROM [{schemaName}].[DB_SETTINGS] WHERE [sKey] = 'VERSION_0')");
                    script.AppendLine($"\t+ '.' + (SELECT CAST([nValue] AS VARCHAR) FROM [{schemaName}].[DB_SETTINGS] WHERE [sKey] = 'VERSION_1')");
                    script.AppendLine($"\t+ '.' + (SELECT CAST([nValue] AS VARCHAR) FROM [{schemaName}].[DB_SETTINGS] WHERE [sKey] = 'VERSION_2')");
                    script.AppendLine($"\t+ '.' + (SELECT CAST([nValue] AS VARCHAR) FROM [{schemaName}].[DB_SETTINGS] WHERE [sKey] = 'VERSION_3');");
                    script.AppendLine();
                    script.AppendLine("PRINT 'Current database version is ' + @DbVersion");
                    script.AppendLine();
                    // The text compared is whatever sourceVersion.ToString() produces.
                    script.AppendFormat("if @DbVersion <> '{0}'", sourceVersion);
                    script.AppendLine();
                    // Severity 11 is an error; RETURN then leaves the batch before the GO that
                    // follows.
                    script.AppendLine("\tRAISERROR('Wrong database version', 11,1);");
                    script.AppendLine("\tRETURN");
                    script.AppendLine("GO");
                    script.AppendLine();
                    script.AppendFormat("print 'upgrading to version {0}';", targetVersion);
                    script.AppendLine();
                    script.AppendLine("GO");

                    break;

                case DbProvider.Oracle:
                    // Client-side directive that exits the script on the first SQL error, so
                    // RAISE_APPLICATION_ERROR below stops the migration.
                    script.AppendLine("WHENEVER SQLERROR EXIT SQL.SQLCODE;");
                    script.AppendLine();
                    script.AppendLine("DECLARE DbVersion varchar2(100);");
                    script.AppendLine("BEGIN");
                    script.AppendLine($"\tSELECT (SELECT TO_CHAR(nValue) FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_0')");
                    script.AppendLine($"\t\t|| '.' || (SELECT TO_CHAR(nValue) FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_1')");
                    script.AppendLine($"\t\t|| '.' || (SELECT TO_CHAR(nValue) FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_2')");
                    script.AppendLine($"\t\t|| '.' || (SELECT TO_CHAR(nValue) FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_3')");
                    script.AppendLine("\tINTO DbVersion FROM DUAL;");
                    script.AppendLine("\tDBMS_OUTPUT.PUT_LINE('Current database version is ' || DbVersion);");
                    script.AppendLine();
                    script.AppendFormat("\tIF DbVersion = '{0}' THEN", sourceVersion);
                    script.AppendLine();
                    script.AppendFormat("\t\tDBMS_OUTPUT.PUT_LINE('upgrading to version {0}');", targetVersion);
                    script.AppendLine();
                    script.AppendLine("\tELSE");
                    script.AppendLine("\t\tRAISE_APPLICATION_ERROR(-20000, 'Wrong database version');");
                    script.AppendLine("\tEND IF;");
                    script.AppendLine("END;");
                    // The slash runs the preceding PL/SQL block.
                    script.AppendLine("/");

                    break;

                case DbProvider.Postgres:
                    script.AppendLine();
                    // An anonymous DO block, since PL/pgSQL IF and RAISE need a procedural
                    // context.
                    script.AppendLine("DO $$");
                    script.AppendLine("DECLARE DbVersion varchar(100);");
                    script.AppendLine("BEGIN");
                    script.AppendLine($"    SELECT(SELECT nValue FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_0')");
                    script.AppendLine($"        || '.' || (SELECT nValue FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_1')");
                    script.AppendLine($"        || '.' || (SELECT nValue FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_2')");
                    script.AppendLine($"        || '.' || (SELECT nValue FROM {schemaName}.DB_SETTINGS WHERE sKey = 'VERSION_3')");
                    script.AppendLine("    INTO DbVersion;");
                    script.AppendLine("    RAISE NOTICE 'Current database version is %', DbVersion;");
                    script.AppendLine("");
                    script.AppendLine($"    IF DbVersion = '{sourceVersion}' THEN");
                    script.AppendLine($"        RAISE NOTICE 'upgrading to version {targetVersion}';");
                    script.AppendLine("    ELSE");
                    script.AppendLine("        RAISE EXCEPTION 'Wrong database version';");
                    script.AppendLine("    END IF;");
                    script.AppendLine("END $$;");
                    break;
            }

            script.AppendLine();
            script.AppendLine();

            return script.ToString();
        }

        /// <summary>
        /// Emits one UPDATE per version part, each followed by the dialect's batch separator, then
        /// a provider-specific closing block.
        /// </summary>
        public string GetMigrationScriptVersionUpdate(DbProvider provider, string schemaName, Version targetVersion)
        {
            StringBuilder script = new StringBuilder();
            DbSqlDialect dialect = DbSqlDialect.Create(provider);

            script.AppendLine();
            script.AppendLine("---> IGNORE");
            script.AppendLine("-- " + new string('=', 80));
            script.AppendLine("-- " + new string('=', 80));
            script.AppendLine("-- Update schema version");
            script.AppendLine("-- " + new string('=', 80));
            script.AppendLine("-- " + new string('=', 80));
            script.AppendLine();

            // Same zero clamping as WriteVersionToDb: target 3.2 writes 3, 2, 0, 0 into VERSION_0
            // to VERSION_3.
            int[] values = new int[] { targetVersion.Major, targetVersion.Minor, Math.Max(0, targetVersion.Build), Math.Max(0, targetVersion.Revision) };

            for (int i = 0; i < values.Length; i++)
            {
                // The statement is written with bracketed identifiers and passed through the
                // provider's dialect.
                string sql = dialect.Translate($"UPDATE [{schemaName}].[DB_SETTINGS] SET [nValue] = {values[i]} WHERE [sKey] = 'VERSION_{i}'");

                script.AppendLine(sql);
                script.AppendLine(dialect.BatchSeparator);
                script.AppendLine();
            }

            // Commit bevor fortfahren!!!!
            switch (provider)
            {
                // Postgres matches no case here and gets nothing after the updates.
                case DbProvider.MsSql:
                    script.AppendLine("print 'done.'");
                    script.AppendLine(dialect.BatchSeparator);
                    break;

                case DbProvider.Oracle:
                    // Important: COMMIT to get rid of enqueue(TX) [transaction_id0]-lock
                    script.AppendLine("COMMIT");
                    script.AppendLine(dialect.BatchSeparator);
                    script.AppendLine();

                    // Prints the completion message only after the COMMIT batch has run.
                    script.AppendLine("BEGIN");
                    script.AppendLine("	DBMS_OUTPUT.PUT_LINE('done.');");
                    script.AppendLine("END;");
                    script.AppendLine(dialect.BatchSeparator);

                    break;
            }

            script.AppendLine();

            return script.ToString();
        }

        /// <summary>
        /// Statements to run before the schema objects are created; only Postgres yields one, and
        /// the other providers yield an empty sequence.
        /// </summary>
        public IEnumerable<string> PreCreationStatements(DbProvider provider, string schemaName)
        {
            switch (provider)
            {
                case DbProvider.Postgres:
                    // Enables the pgcrypto extension and succeeds if it is already present.
                    yield return "create extension if not exists pgcrypto";
                    break;
            }
        }


        /// <summary>
        /// Creates a shared role and grants it access to the new schema's objects; Postgres gets no
        /// statements.
        /// </summary>
        public IEnumerable<string> PostCreationStatements(DbProvider provider, string schemaName)
        {
            switch (provider)
            {
                case DbProvider.MsSql:
                    // Creates the role only when no database role with that name exists, so reruns
                    // succeed.
                    yield return "IF NOT EXISTS (SELECT 0 FROM sys.database_principals WHERE type_desc = 'DATABASE_ROLE' AND name = 'ZALVAVIA_SYSTEM') EXEC ('CREATE ROLE [ZALVAVIA_SYSTEM]')";
                    // One schema-level grant covers every object in the schema, including ones
                    // created later.
                    yield return $"GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON schema :: [{schemaName}] TO [ZALVAVIA_SYSTEM]";
                    break;

                case DbProvider.Oracle:
                    {
                        // Oracle has no IF NOT EXISTS for roles, so the block attempts the
                        // creation and handles the error.
                        var createRole = new StringBuilder();
                        createRole.AppendLine("BEGIN");
                        createRole.AppendLine("  EXECUTE IMMEDIATE 'CREATE ROLE ZALVAVIA_SYSTEM';");
                        createRole.AppendLine("  EXECUTE IMMEDIATE 'GRANT CREATE SESSION TO ZALVAVIA_SYSTEM';");
                        //Oracle SQL code to check create the role every time the schema is created:
                        createRole.AppendLine("EXCEPTION");
                        createRole.AppendLine("  WHEN OTHERS THEN");
                        createRole.AppendLine("  IF SQLCODE <> -01921 THEN"); //-01921 : role name ZALVAVIA_SYSTEM conflicts with another user or role name
                        createRole.AppendLine("    RAISE;");              //if the role exists and was not created during this schema creation then simply continue with the rest of the script, otherwise an exception will be raised.
                        createRole.AppendLine("  END IF;");
                        createRole.AppendLine("END;");

                        yield return createRole.ToString();

                        // allow the role to access the schema
                        var accessSchema = new StringBuilder();
                        // Oracle has no schema-level grant here, so this block loops over the
                        // schema's existing objects and grants each one separately.
                        accessSchema.AppendLine("BEGIN");
                        accessSchema.AppendLine("  FOR x IN ( SELECT owner, object_name, ");
                        // Tables get select, insert, update and delete; sequences and views get
                        // select; packages, procedures and functions fall through to execute.
                        accessSchema.AppendLine("                    DECODE(object_type, 'TABLE' ,   'select, insert, update, delete',");
                        accessSchema.AppendLine("                                        'SEQUENCE', 'select',");
                        accessSchema.AppendLine("                                        'VIEW',     'select',");
                        accessSchema.AppendLine("                                                    'execute') AS privs");
                        accessSchema.AppendLine("             FROM all_objects");
                        accessSchema.AppendLine("             WHERE object_type IN ('TABLE', 'PACKAGE', 'PROCEDURE',  'FUNCTION', 'SEQUENCE', 'VIEW')");
                        // The owner is compared uppercased, because Oracle stores unquoted
                        // identifiers in uppercase.
                        accessSchema.AppendLine($"             AND owner = '{schemaName.ToUpper()}')");
                        accessSchema.AppendLine("  LOOP");
                        accessSchema.AppendLine("    BEGIN");
                        // Owner and object name are double-quoted so names keep their exact case
                        // in the dynamic GRANT.
                        accessSchema.AppendLine("      EXECUTE IMMEDIATE 'grant ' || x.privs || ' on \"' || x.owner || '\".\"' || x.object_name || '\" to ZALVAVIA_SYSTEM';");
                        accessSchema.AppendLine("    END;");
                        accessSchema.AppendLine("  END LOOP;");
                        accessSchema.AppendLine("END;");

                        yield return accessSchema.ToString();
                    }
                    break;

                case DbProvider.Postgres:
                    break;
            }

        }
    }
}
