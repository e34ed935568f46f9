// Stands in for System.Data.SqlServerCe.SqlCeEngine of SQL Server Compact (not served, Windows
// only): CreateDatabase makes an empty SQLite database file at the connection string's "Data Source".
using System.Data.SQLite;
using System.IO;

namespace System.Data.SqlServerCe;

public sealed class SqlCeEngine : IDisposable
{
    private readonly string _connectionString;

    public SqlCeEngine(string connectionString)
    {
        _connectionString = connectionString;
    }

    /// <summary>
    /// Fails, as SSCE does, when the file already exists.
    /// </summary>
    public void CreateDatabase()
    {
        var path = new SQLiteConnectionStringBuilder(SqlCeConnection.ToSqliteConnectionString(_connectionString)).DataSource;
        if (File.Exists(path))
            throw new IOException("The database file already exists: " + path);
        SQLiteConnection.CreateFile(path);
    }

    public void Dispose()
    {
    }
}
