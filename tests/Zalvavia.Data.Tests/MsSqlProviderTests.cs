/*
 * Checks the MsSql provider without a database. A connector built from settings with provider name
 * MsSql, together with that name's factory, must report DbProvider.MsSql. It must also yield a
 * SqlClient connection whose DataSource is the Server part, a stored-procedure command for the
 * given name, and a null parameter value that becomes DBNull.Value.
 */
using System.Configuration;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Zalvavia.Data.Tests;

/// <summary>Provider "MsSql" (no SQL Server runs here; the Database extension's test takes it to the network).</summary>
public class MsSqlProviderTests
{
    [Fact]
    public void MsSqlConnectorBuildsSqlClientConnectionsCommandsAndParameters()
    {
        var css = new ConnectionStringSettings("db", "Server=127.0.0.1,1;Database=reports;User ID=u;Password=p", "MsSql");
        using var connector = new DbConnector(css);
        var factory = DbExtProviderFactories.GetFactory("MsSql");

        var command = factory.CreateCommand(factory.CreateConnection(connector.ConnectionString), "dbo.add_report", [connector.CreateParameter("@name", null)]);

        Assert.Equal(DbProvider.MsSql, connector.Provider);
        Assert.Equal(("127.0.0.1,1", CommandType.StoredProcedure, DBNull.Value), (((SqlConnection)command.Connection!).DataSource, command.CommandType, command.Parameters[0].Value));
    }
}
