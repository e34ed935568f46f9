// Stands in for System.Data.SqlServerCe.SqlCeConnection of SQL Server Compact (not served, Windows
// only): the database file named by "Data Source" is opened with SQLite. Other keys of the SSCE
// connection string (Password, Max Database Size ...) are not used: the file is not encrypted.
using System.Data.Common;
using System.Data.SQLite;

namespace System.Data.SqlServerCe;

public sealed class SqlCeConnection : IDisposable
{
    internal SQLiteConnection Connection { get; } = new SQLiteConnection();

    public string ConnectionString { get; set; }

    public void Open()
    {
        Connection.ConnectionString = ToSqliteConnectionString(ConnectionString);
        Connection.Open();
    }

    public void Close() => Connection.Close();

    public void Dispose() => Connection.Dispose();

    // "Data Source=C:\db.sdf;Password=x" gives "data source=C:\db.sdf"; FailIfMissing as SSCE
    // does not create a database on open.
    internal static string ToSqliteConnectionString(string connectionString)
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        return new SQLiteConnectionStringBuilder { DataSource = (string)builder["Data Source"], FailIfMissing = true }.ConnectionString;
    }
}
