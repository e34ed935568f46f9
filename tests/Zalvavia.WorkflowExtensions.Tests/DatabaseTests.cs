/*
 * Runs the database actions against SQLite files, a PostgreSQL server shared by the class, a SQL
 * Server Compact file, and unreachable Oracle and SQL Server addresses, then checks the variables,
 * files and findings they produce. Each test chains rules in one job, so later rules see the
 * tables and kept connections of earlier ones. A last step writes the saved variables, joined by
 * '|', for ReadOut. Row results are XML, which Rows flattens for comparison.
 */
using System.Xml.Linq;
using Xunit;
using Zalvavia.Data.Tests;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// xUnit creates one PostgresServer for all tests of this class and passes it to the constructor,
/// so tables made by one test may still be there in the next.
/// </summary>
public class DatabaseTests : IDisposable, IClassFixture<PostgresServer>
{
    // The Database extension's action ids (its ActionIds).
    private const string SqliteCreate = "e9e996ac-7c81-4889-a306-065262ca840f", SqliteQuery = "d4a02b13-d165-4d2f-ae5b-51ca35c6b3ee",
        SqliteSelect = "a0f39a5e-ef74-4910-a434-ed5d4454c1a4", PgQuery = "ce972598-ea6d-47cb-9b9e-ea0f4374dc92", PgSelect = "40789223-b6d3-4492-b373-617fbba10d21",
        PgProcedure = "c5cbf8e5-3ae4-47bd-8f0f-5991789b6ec1", DataQuery = "9068a65b-0d54-48da-986e-b0fa2c2705e1", DataSelect = "d6414d3a-aecf-4c5b-95b8-850666af6973",
        SsceCreate = "f56d8492-13fb-44af-9772-9c73873f21d5", SsceQuery = "d0bf6c3e-af76-494e-ad18-1ee3bc98d1d3", SsceUpdate = "63601c9c-3f72-46a6-848a-812a9456401c",
        OracleQuery = "3b71680f-38b5-468f-b8b8-36217c7ced84";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();
    private readonly string _postgres;

    /// <summary>
    /// Keeps the plain connection string that the PostgreSQL rules pass as connection_string.
    /// </summary>
    public DatabaseTests(PostgresServer server) => _postgres = server.ConnectionString.ConnectionString;

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// Each child of the root is one row, whose child values are joined with commas. For example,
    /// &lt;r&gt;&lt;row&gt;&lt;id&gt;7&lt;/id&gt;&lt;name&gt;se|ven&lt;/name&gt;&lt;/row&gt;&lt;/r&gt;
    /// gives "7,se|ven".
    /// </summary>
    private static string[] Rows(string xml) => XElement.Parse(xml).Elements().Select(row => string.Join(",", row.Elements().Select(field => field.Value))).ToArray();

    [Fact]
    public void Job_creates_a_sqlite_file_inserts_and_selects_into_a_variable_and_a_file()
    {
        var db = Path.Combine(_harness.WorkFolder, "data.sqlite");
        var xml = Path.Combine(_harness.WorkFolder, "rows.xml");
        var connection = ("connection_string", $"Data Source={db}");
        // The insert reuses the connection that the table rule keeps, so it has to run after that
        // rule.
        Run(_harness,
            Rule("create", SqliteCreate, ("database_path", db), ("save_success_to", "p_created")),
            Rule("table", SqliteQuery, connection, ("sql_query", "CREATE TABLE items (id INTEGER, name TEXT)"), ("keep_connection", "true")),
            // Typed "$" parameters; the kept connection is used again without a connection string.
            Rule("insert", SqliteQuery, ("use_existing_connection", "true"), ("sql_query", "INSERT INTO items VALUES ($id, $name), ($id + 1, 'eight'); SELECT changes()"),
                ("$id", "Int32|7"), ("$name", "String|se|ven"), ("save_result_to_variable", "p_inserted")),
            Rule("select", SqliteSelect, connection, ("sql_query", "SELECT id, name FROM items ORDER BY id"), ("save_result_to_variable", "p_rows"), ("save_result_to_file", xml), ("save_success_to", "p_selected")),
            Rule("scalar", SqliteSelect, connection, ("sql_query", "SELECT max(id) FROM items WHERE id < $limit"), ("$limit", "Int32|8"), ("use_scalar", "true"), ("save_result_to_variable", "p_max")),
            WriteOut(_harness, "{{p_created}}|{{p_inserted}}|{{p_selected}}|{{p_rows}}|{{p_max}}"));

        // p_inserted is 2 from SELECT changes() after the two-row insert. p_rows holds the name
        // p_rows_pointer instead of the rows, which go into that variable. The scalar is max(id)
        // below 8, that is 7.
        Assert.Equal("true|2|true|p_rows_pointer|7", ReadOut(_harness));
        // The name kept its '|' because "String|se|ven" splits at the first '|' into the type
        // String and the value se|ven.
        Assert.Equal(new[] { "7,se|ven", "8,eight" }, Rows(File.ReadAllText(xml)));
    }

    [Fact]
    public void Sqlite_select_binds_its_parameters_when_it_returns_rows()
    {
        var connection = ("connection_string", $"Data Source={Path.Combine(_harness.WorkFolder, "data.sqlite")}");
        var xml = Path.Combine(_harness.WorkFolder, "rows.xml");
        Run(_harness,
            Rule("table", SqliteQuery, connection, ("sql_query", "CREATE TABLE items (id INTEGER, name TEXT); INSERT INTO items VALUES (1, 'one'), (2, 'two'), (3, 'three')")),
            Rule("select", SqliteSelect, connection, ("sql_query", "SELECT id, name FROM items WHERE id >= $min ORDER BY id"), ("$min", "Int32|2"), ("save_result_to_file", xml)));

        // $min bound as Int32 2 leaves rows 2 and 3 of the three inserted.
        Assert.Equal(new[] { "2,two", "3,three" }, Rows(File.ReadAllText(xml)));
    }

    [Fact]
    public void Job_runs_queries_selects_and_a_stored_procedure_on_postgresql_and_through_zalvavia_data()
    {
        var connection = ("connection_string", _postgres);
        // The provider-based actions need a provider name besides the connection string; their
        // rules spread this pair first.
        var data = new[] { connection, ("provider", "Npgsql") };
        var xml = Path.Combine(_harness.WorkFolder, "rows.xml");
        Run(_harness,
            Rule("table", PgQuery, connection, ("sql_query", "CREATE TABLE items (id integer, name text); INSERT INTO items VALUES (1, 'one'), (2, 'two')"), ("save_result_to_variable", "p_inserted")),
            Rule("proc", PgQuery, connection, ("sql_query", "CREATE PROCEDURE add_one(IN a integer, INOUT b integer) LANGUAGE plpgsql AS $$ BEGIN b := a + 1; END $$")),
            Rule("select", PgSelect, connection, ("sql_query", "SELECT id, name FROM items ORDER BY id"), ("save_result_to_file", xml)),
            Rule("call", PgProcedure, connection, ("procedure_name", "add_one"), ("input_parameter", "Integer;a=41"), ("output_parameter", "Integer;b"), ("save_result_to_variable", "p_called")),
            Rule("update", DataQuery, [.. data, ("sql_query", "UPDATE items SET name = 'uno' WHERE id = 1"), ("save_result_to_variable", "p_updated")]),
            Rule("name", DataSelect, [.. data, ("sql_query", "SELECT name FROM items WHERE id = 1"), ("use_scalar", "true"), ("save_result_to_variable", "p_name")]),
            WriteOut(_harness, "{{p_inserted}}|{{p_called}}|{{p_updated}}|{{p_name}}"));

        // 2 rows are inserted, and in the procedure's data set XML b holds 41 + 1 = 42. The update
        // touches 1 row, and the scalar select runs after it, so it reads uno.
        Assert.Equal("2|<NewDataSet><Table><b>42</b></Table><b>42</b></NewDataSet>|1|uno", ReadOut(_harness));
        Assert.Equal(new[] { "1,one", "2,two" }, Rows(File.ReadAllText(xml)));
    }

    [Fact]
    public void Job_creates_updates_and_queries_a_sql_server_compact_file()
    {
        var connection = ("connection_string", $"Data Source={Path.Combine(_harness.WorkFolder, "data.sdf")}");
        Run(_harness,
            Rule("create", SsceCreate, connection, ("save_success_to", "p_created")),
            Rule("table", SsceUpdate, connection, ("sql_query", "CREATE TABLE items (id INTEGER, name TEXT)")),
            Rule("insert", SsceUpdate, connection, ("sql_query", "INSERT INTO items VALUES (1, 'one'), (2, 'two')"), ("save_result_to_variable", "p_inserted")),
            Rule("select", SsceQuery, connection, ("sql_query", "SELECT id, name FROM items ORDER BY id"), ("save_result_to_variable", "p_rows")),
            Rule("again", SsceCreate, connection, ("save_success_to", "p_again"), ("save_error_to", "p_again_error")),
            WriteOut(_harness, "{{p_created}}|{{p_inserted}}|{{p_again}}|{{p_again_error}}\n{{p_rows_pointer}}"));

        // Split at the first newline only, so the row XML after it stays whole.
        var lines = ReadOut(_harness).Split('\n', 2);
        // The second create on the existing file fails, giving p_again false and this error text,
        // compared case-insensitively.
        Assert.StartsWith("true|2|false|Error creating the database. The database file already exists", lines[0], StringComparison.OrdinalIgnoreCase);
        Assert.Equal(new[] { "1,one", "2,two" }, Rows(lines[1]));
    }

    [Fact]
    public void Bad_sql_missing_parameters_and_unreachable_servers_report_the_error_variable()
    {
        var sqlite = ("connection_string", $"Data Source={Path.Combine(_harness.WorkFolder, "data.sqlite")}");
        // Each rule saves its error to a variable of its own, so one failure does not hide
        // another. The Oracle and SQL Server rules point at loopback port 1 with short timeouts,
        // so connecting fails quickly.
        var (_, report) = Run(_harness,
            Rule("bad", SqliteQuery, sqlite, ("sql_query", "SELEC 1"), ("report_findings", "true"), ("save_success_to", "p_bad_ok"), ("save_error_to", "p_bad")),
            Rule("unbound", SqliteQuery, sqlite, ("sql_query", "SELECT $name"), ("save_error_to", "p_unbound")),
            Rule("nopath", SqliteCreate, ("database_path", ""), ("save_error_to", "p_nopath")),
            Rule("nokept", SqliteSelect, ("use_existing_connection", "true"), ("sql_query", "SELECT 1"), ("save_error_to", "p_nokept")),
            Rule("pgbad", PgSelect, ("connection_string", _postgres), ("sql_query", "SELECT * FROM missing_table"), ("save_error_to", "p_pgbad")),
            Rule("type", PgProcedure, ("connection_string", _postgres), ("procedure_name", "add_one"), ("input_parameter", "Int;a=1"), ("save_error_to", "p_type")),
            Rule("oracle", OracleQuery, ("connection_string", "User Id=u;Password=p;Data Source=127.0.0.1:1/XE;Connection Timeout=5"), ("sql_query", "SELECT 1 FROM dual"), ("save_error_to", "p_oracle")),
            Rule("mssql", DataQuery, ("provider", "MsSql"), ("connection_string", "Server=127.0.0.1,1;Database=Reports;User ID=u;Password=p;Encrypt=false;Connect Timeout=2"), ("sql_query", "SELECT 1"), ("save_error_to", "p_mssql")),
            WriteOut(_harness, "{{p_bad_ok}}|{{p_bad}}|{{p_unbound}}|{{p_nopath}}|{{p_nokept}}|{{p_pgbad}}|{{p_type}}|{{p_oracle}}|{{p_mssql}}"));

        var lines = ReadOut(_harness).Split('|');
        // The failing query sets its success variable to false and its error variable to the
        // provider's message.
        Assert.Equal("false", lines[0]);
        Assert.Contains("syntax error", lines[1]);
        Assert.Contains("parameters", lines[2], StringComparison.OrdinalIgnoreCase);
        // An empty database_path has its own message. use_existing_connection with no connection
        // kept earlier in this job fails to connect.
        Assert.Equal(new[] { "Database path is empty.", "Error connecting to the database" }, lines[3..5]);
        Assert.Contains("missing_table", lines[5]);
        // Int is not an accepted type name, unlike Integer in the procedure test, and the message
        // quotes it.
        Assert.StartsWith("Invalid input type \"Int\"", lines[6]);
        // The Oracle message differs from the SQLite one by a missing "the".
        Assert.Equal("Error connecting to database", lines[7]);
        // SQL Server through Zalvavia.Data: the provider is found and the connection goes to the network.
        Assert.Contains("network-related", lines[8]);
        // Only the bad rule sets report_findings, and its one finding quotes the failing SQL.
        Assert.Contains("SELEC 1", Assert.Single(Findings(report, "bad")));
    }
}
