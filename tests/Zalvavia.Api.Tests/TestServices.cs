/*
 * Builds the shared fixtures for the API tests. The static constructor writes a temporary config
 * root and sets the environment variable to it. The root holds a host file, a retry file and two
 * schemas that accept any content. One in-process HTTP listener on the loopback address serves
 * canned answers for the services that the host file routes to it. Tests register answers on the
 * listener by path, build a provider with Build, and read back the recorded requests. The listener
 * and the config are static, so both live for the whole test process and every test sees them.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Zalvavia.Api.Extensions;
using Zalvavia.Api.Security;
using Zalvavia.Configuration;

namespace Zalvavia.Api.Tests;

/// <summary>
/// What the tests share, made once per process because the config root (ZALVAVIA_CONFIG) is read
/// once: a listener on 127.0.0.1 standing in for the services, a system certificate, and a config
/// root whose servicehosts.xml puts the services on that listener.
/// </summary>
internal static class TestServices
{
    public const string AppMachine = "test-app-machine";

    /// <summary>
    /// One certificate shared by Build and TokenOptions, so a token signed through one set of
    /// options validates through the other.
    /// </summary>
    public static readonly X509Certificate2 Certificate = CreateCertificate();
    /// <summary>
    /// Static field initializers run before the static constructor body, so Services.Port is
    /// already known when the host file below is written.
    /// </summary>
    public static readonly Listener Services = new();

    static TestServices()
    {
        // CreateTempSubdirectory gives a new uniquely named folder, so separate test runs do not
        // overwrite each other's config.
        var root = Directory.CreateTempSubdirectory("zalvavia-api-tests-").FullName;
        // Any first access to TestServices runs this constructor, so the variable is set before
        // the first Build call can read configuration.
        Environment.SetEnvironmentVariable(ZalvaviaConfigFolder.EnvironmentVariableName, root);
        Write(root, "Foundation/CurrentConfig/servicehosts.xml", $"""
            <serviceHosting>
              <host name="127.0.0.1" machine="{AppMachine}">
                <service name="CoreServices"><public port="{Services.Port}"/></service>
                <service name="JobManagementServices"><public port="{Services.Port}"/></service>
                <service name="StorageServices"><local port="9001"/><public port="9443" ssl="true"/></service>
              </host>
              <host name="other-host">
                <service name="StorageServices"><public port="9444" ssl="true"/></service>
              </host>
            </serviceHosting>
            """);
        // The retry settings use delay 1, count 2 and 503 as the only handled code.
        Write(root, "Foundation/CurrentConfig/serviceretry.xml", """<serviceRetry delay="1" count="2"><handledCode>503</handledCode></serviceRetry>""");
        // Each config file gets a schema whose root element matches its own. The schema's content
        // is xs:any and xs:anyAttribute with processContents skip, so validation accepts whatever
        // children and attributes the two test files have.
        foreach (var (schema, element) in new[] { ("servicehosts", "serviceHosting"), ("serviceretry", "serviceRetry") })
        {
            Write(root, $"Foundation/Schemas/{schema}.xsd", $"""
                <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
                  <xs:element name="{element}"><xs:complexType>
                    <xs:sequence><xs:any processContents="skip" minOccurs="0" maxOccurs="unbounded"/></xs:sequence>
                    <xs:anyAttribute processContents="skip"/>
                  </xs:complexType></xs:element>
                </xs:schema>
                """);
        }
    }

    /// <summary>
    /// The services as a program sets them up: system client for the given host, the system
    /// certificate, and what the test adds.
    /// </summary>
    public static ServiceProvider Build(string hostName, Action<IServiceCollection> configure)
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureZalvaviaSystemClient(hostName);
        // Options Configure actions run in the order they were registered, so a Configure call
        // made in configure runs after this one and can replace the certificate.
        services.Configure<InternalAccessTokenOptions>(options => options.Certificate = new CertificateOptions { Certificate = Certificate });
        configure(services);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Builds options without a container. A null argument falls back to the shared certificate,
    /// and passing CreateCertificate() gives tokens signed with a key that the default validator
    /// does not know.
    /// </summary>
    public static InternalAccessTokenOptions TokenOptions(X509Certificate2 certificate = null) => new() { Certificate = new CertificateOptions { Certificate = certificate ?? Certificate } };

    /// <summary>
    /// Each call makes a new 2048-bit RSA key. The validity runs from one day before to one day
    /// after now, so a small clock difference does not make the certificate not yet valid.
    /// </summary>
    public static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Zalvavia test system", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
    }

    private static void Write(string root, string path, string text)
    {
        var file = Path.Combine(root, path);
        // The nested CurrentConfig and Schemas folders do not exist in a fresh temp folder, so the
        // missing parents are created first.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, text);
    }

    /// <summary>
    /// Answers each request with the next answer given for its path (the last one stays) and
    /// records path, query and Authorization header.
    /// </summary>
    public sealed class Listener
    {
        private readonly HttpListener _listener = new();
        /// <summary>
        /// Per request path, a queue of answers. When only one answer is left it is peeked rather
        /// than dequeued, so it keeps answering.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<(int Status, string Body)>> _answers = new();

        public int Port { get; }
        /// <summary>
        /// Requests from all tests in the process pile up in arrival order, which is why Last picks
        /// the newest match.
        /// </summary>
        public ConcurrentQueue<(string PathAndQuery, string Authorization)> Requests { get; } = new();

        public Listener()
        {
            // Binding to port 0 lets the operating system pick a free port. The port is then
            // released and used as the HttpListener prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Only the root prefix is registered, so every path on this port comes to this one
            // listener.
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            // Background loop that serves one request at a time and never exits, for the life of
            // the process.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    Requests.Enqueue((context.Request.Url!.PathAndQuery, context.Request.Headers["Authorization"]));
                    // A path with no registered answers gets 404 and an empty body.
                    var (status, body) = (404, "");
                    // Lookup uses AbsolutePath, so the query does not take part. With more than
                    // one answer queued, the next one is dequeued; with one answer, First returns
                    // it without removing it. Example: after Answer(p, (503, ""), (200, "ok")),
                    // the first request gets 503 and every later one gets 200.
                    if (_answers.TryGetValue(context.Request.Url.AbsolutePath, out var answers))
                    {
                        (status, body) = answers.Count > 1 && answers.TryDequeue(out var next) ? next : answers.First();
                    }
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                    context.Response.Close();
                }
            });
        }

        /// <summary>
        /// Replaces the whole queue for the path, which discards answers left over from earlier
        /// tests.
        /// </summary>
        public void Answer(string path, params (int Status, string Body)[] answers) => _answers[path] = new(answers);

        /// <summary>
        /// Matches the path exactly or followed by "?", so "/a" does not match "/ab".
        /// Enumerable.Last throws when no recorded request matches.
        /// </summary>
        public (string PathAndQuery, string Authorization) Last(string path) => Requests.Last(r => r.PathAndQuery.StartsWith(path + "?") || r.PathAndQuery == path);
    }

    /// <summary>
    /// CoreServices' claims of a user, without a service.
    /// </summary>
    public sealed class FixedClaims(params Claim[] claims) : IUserClaimProvider
    {
        /// <summary>
        /// Returns the same claims whatever user id is asked for.
        /// </summary>
        public Task<IEnumerable<Claim>> GetUserClaimsAsync(int userId) => Task.FromResult<IEnumerable<Claim>>(claims);
    }
}
