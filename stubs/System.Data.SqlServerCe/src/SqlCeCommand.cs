// Stands in for System.Data.SqlServerCe.SqlCeCommand of SQL Server Compact (not served, Windows
// only): the statement runs on the connection's SQLite database.
using System.Data.SQLite;

namespace System.Data.SqlServerCe;

public sealed class SqlCeCommand : IDisposable
{
    private readonly SQLiteCommand _command;

    public SqlCeCommand(string commandText)
    {
        _command = new SQLiteCommand(commandText);
    }

    public SqlCeConnection Connection { get; set; }

    public object ExecuteScalar()
    {
        _command.Connection = Connection.Connection;
        return _command.ExecuteScalar();
    }

    public int ExecuteNonQuery()
    {
        _command.Connection = Connection.Connection;
        return _command.ExecuteNonQuery();
    }

    public void Dispose() => _command.Dispose();
}
