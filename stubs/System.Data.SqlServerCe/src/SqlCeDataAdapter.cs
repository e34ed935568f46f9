// Stands in for System.Data.SqlServerCe.SqlCeDataAdapter of SQL Server Compact (not served, Windows
// only): fills a DataSet from the connection's SQLite database.
using System.Data.SQLite;

namespace System.Data.SqlServerCe;

public sealed class SqlCeDataAdapter : IDisposable
{
    private readonly SQLiteDataAdapter _adapter;

    public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
    {
        _adapter = new SQLiteDataAdapter(selectCommandText, selectConnection.Connection);
    }

    public int Fill(DataSet dataSet) => _adapter.Fill(dataSet);

    public void Dispose() => _adapter.Dispose();
}
