/*
 * Holds the category label "Database" and six subject labels, one for each database kind the
 * connection code handles, as constant strings.
 */
namespace Zalvavia.Workflow.Extension.Database;
public static class MetaDataConstants
{
    public const string Category = "Database";

    public const string SubjectZalvaviaData = "ZALVAVIA.Data";
    public const string SubjectOracle = "ORACLE";
    public const string SubjectPostgreSql = "PostgreSQL";
    public const string SubjectSqlServer = "SQL Server";
    public const string SubjectSqlite = "SQLite";
    public const string SubjectSqlCompactSsce = "SQL Compact (SSCE)";
}
