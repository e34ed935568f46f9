// Part of the stand-in for the suite's back-end services (see StandInServer): JobManagementServices'
// report routes on the report database, which the real service reads. Where the config root
// (ZALVAVIA_CONFIG) names a database in Foundation/CurrentConfig/database.xml (its default
// connection, PostgreSQL), report contexts and their results are read from, and deleted in, the
// tables of schema FOUNDATION that the engine's report storage writes.
using System.Xml.Linq;
using Npgsql;
using NpgsqlTypes;
using Zalvavia.JobManagementServices.API.Client.v5;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// The stored reports: contexts with their severities and attributes, the checks' finding counts
/// (with the path of item names from the top group down) and deleting a context with all it holds.
/// </summary>
public sealed class ReportDatabase(string connectionString)
{
    private const string ContextFilter = "(@application IS NULL OR lower(c.sapplication) = lower(@application)) AND (@sequence IS NULL OR lower(c.ssequence) = lower(@sequence))";

    /// <summary>The database that the config root names, or null where it names none.</summary>
    public static ReportDatabase Configured()
    {
        var file = Path.Combine(Environment.GetEnvironmentVariable("ZALVAVIA_CONFIG") ?? "", "Foundation", "CurrentConfig", "database.xml");
        if (Environment.GetEnvironmentVariable("ZALVAVIA_CONFIG") == null || !File.Exists(file))
            return null;
        var database = XDocument.Load(file).Root!;
        var connections = database.Elements("connection").ToArray();
        var connection = connections.FirstOrDefault(c => string.Equals((string)c.Attribute("name"), (string)database.Attribute("default"), StringComparison.OrdinalIgnoreCase)) ?? connections.First();
        return new ReportDatabase((string)connection.Attribute("connectionString"));
    }

    public ReportContextDto[] GetContexts(string application, string sequence, string jobDescription, string context)
    {
        var contexts = Rows("SELECT sjobid, stranslationcontext, ntranslationrevision, sapplication, ssequence, sjobdescription, sreportdescription, sbasepath, sreportpath, dcreated, nruntime, sprofile, nuserid, sresultokcolor"
                + $" FROM foundation.jm_report_context c WHERE {ContextFilter} AND (@jobDescription IS NULL OR lower(c.sjobdescription) = lower(@jobDescription))"
                + " AND (@context IS NULL OR lower(c.stranslationcontext) = lower(@context)) ORDER BY c.dcreated",
                ("application", application), ("sequence", sequence), ("jobDescription", jobDescription), ("context", context))
            .Select(r => new ReportContextDto
            {
                JobId = (string)r[0], TranslationContext = (string)r[1], TranslationRevision = (int)r[2], Application = (string)r[3], Sequence = (string)r[4],
                JobDescription = (string)r[5], ReportDescription = (string)r[6], BasePath = (string)r[7], ReportPath = (string)r[8],
                Created = r[9] is DateTime created ? new DateTimeOffset(created) : null, Runtime = (int)r[10], Profile = (string)r[11], UserId = (int?)r[12],
                ResultOkColor = (string)r[13], Severities = [], Attributes = new Dictionary<string, ICollection<string>>()
            }).ToDictionary(c => c.JobId);
        var ids = ("ids", (object)contexts.Keys.ToArray());
        foreach (var r in Rows("SELECT sjobid, nlevel, sname, scolor, ncount FROM foundation.jm_report_severity WHERE sjobid = ANY(@ids) ORDER BY nlevel", ids))
            contexts[(string)r[0]].Severities.Add(new ReportSeverityDto { Level = (int)r[1], Name = (string)r[2], Color = (string)r[3], Count = (int)r[4] });
        foreach (var r in Rows("SELECT sjobid, skey, svalue FROM foundation.jm_report_attribute_value WHERE sjobid = ANY(@ids) ORDER BY nindex", ids))
        {
            var attributes = contexts[(string)r[0]].Attributes;
            if (!attributes.TryGetValue((string)r[1], out var values))
                attributes[(string)r[1]] = values = new List<string>();
            values.Add((string)r[2]);
        }
        return contexts.Values.ToArray();
    }

    /// <summary>The checks with findings of the job, or else of the application's (and sequence's) jobs.</summary>
    public ReportStructureItemResultDto[] GetFindings(string jobId, string application, string sequence, string structureName, string structurePath)
    {
        var items = Rows("SELECT s.sjobid, s.sitemid, s.sparentid, s.sitemname, s.ntype, s.nseverity, s.nfindingcount, v.sname FROM foundation.jm_report_structure s"
            + " JOIN foundation.jm_report_context c ON c.sjobid = s.sjobid LEFT JOIN foundation.jm_report_severity v ON v.sjobid = s.sjobid AND v.nlevel = s.nseverity"
            + $" WHERE CASE WHEN @jobId IS NULL THEN {ContextFilter} ELSE s.sjobid = @jobId END ORDER BY s.nid",
            ("jobId", jobId), ("application", application), ("sequence", sequence));
        var byId = new Dictionary<(string, string), object[]>();
        foreach (var item in items)
            byId.TryAdd(((string)item[0], (string)item[1]), item);
        string PathOf(object[] item) => (item[2] is string parent && byId.TryGetValue(((string)item[0], parent), out var group) ? PathOf(group) + "/" : "") + item[3];
        return items.Where(i => (int)i[4] == 0 && (int)i[6] > 0 && JobManagementStandIn.Matches(structureName, (string)i[3]))
            .Select(i => new ReportStructureItemResultDto { JobId = (string)i[0], StructurePath = PathOf(i), SeverityLevel = (int)i[5], SeverityName = (string)i[7], Count = (int)i[6] })
            .Where(f => JobManagementStandIn.Matches(structurePath, f.StructurePath))
            .ToArray();
    }

    /// <summary>Deletes the job's context; its structure, findings, severities and attributes go with it.</summary>
    public void DeleteContext(string jobId) => Rows("DELETE FROM foundation.jm_report_context WHERE sjobid = @jobId", ("jobId", jobId));

    private List<object[]> Rows(string sql, params (string Name, object Value)[] parameters)
    {
        using var connection = new NpgsqlConnection(connectionString);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var (name, value) in parameters)
            command.Parameters.Add(value is string[] ? new NpgsqlParameter(name, value) : new NpgsqlParameter(name, NpgsqlDbType.Text) { Value = value ?? DBNull.Value });
        using var reader = command.ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row.Select(value => value is DBNull ? null : value).ToArray());
        }
        return rows;
    }
}
