using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Zalvavia.StandIn.Services;

namespace Zalvavia.Testing;

/// <summary>
/// Runs the stand-in for the suite's back-end services and the docuBridge server
/// (stubs/ZalvaviaServices) in the test process on a free port of 127.0.0.1, and writes into a
/// config root what the product's clients need to find and call it: servicehosts.xml (every
/// service on that port), serviceretry.xml, serviceauth.xml with a new system certificate
/// (zalvavia-system.pfx, for the internal tokens) and schemas for them. The test puts its data
/// (users, templates, dictionaries ...) into <see cref="Server"/>.
/// </summary>
public sealed class ServicesStandIn : IDisposable
{
    public static readonly string[] ServiceNames =
    [
        "CoreServices", "JobManagementServices", "StorageServices", "SubmissionRepositoryService", "SubmissionValidationServices",
        "ExplorerService", "SubmissionService", "InfoBrokerService"
    ];

    public StandInServer Server { get; }

    /// <summary>The address of every service, e.g. http://127.0.0.1:5123/.</summary>
    public Uri BaseAddress { get; }

    public ServicesStandIn(string configRoot)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        Server = new StandInServer(["--urls", $"http://127.0.0.1:{port}"]);
        Server.App.StartAsync().GetAwaiter().GetResult();

        var services = string.Concat(ServiceNames.Select(name => $"""<service name="{name}"><public port="{port}"/></service>"""));
        Write(configRoot, "Foundation/CurrentConfig/servicehosts.xml", $"""<serviceHosting externalHostName="127.0.0.1"><host name="127.0.0.1">{services}</host></serviceHosting>""");
        Write(configRoot, "Foundation/CurrentConfig/serviceretry.xml", """<serviceRetry delay="1" count="2"><handledCode>503</handledCode></serviceRetry>""");
        Write(configRoot, "Foundation/CurrentConfig/serviceauth.xml", """<serviceAuthentication><accessToken/><clientCertificate/></serviceAuthentication>""");
        using (var rsa = RSA.Create(2048))
        {
            var request = new CertificateRequest("CN=Zalvavia test system", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            File.WriteAllBytes(Path.Combine(configRoot, "Foundation/CurrentConfig/zalvavia-system.pfx"), certificate.Export(X509ContentType.Pkcs12));
        }
        foreach (var (schema, element) in new[] { ("servicehosts", "serviceHosting"), ("serviceretry", "serviceRetry"), ("serviceauth", "serviceAuthentication") })
        {
            Write(configRoot, $"Foundation/Schemas/{schema}.xsd", $"""
                <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
                  <xs:element name="{element}"><xs:complexType>
                    <xs:sequence><xs:any processContents="skip" minOccurs="0" maxOccurs="unbounded"/></xs:sequence>
                    <xs:anyAttribute processContents="skip"/>
                  </xs:complexType></xs:element>
                </xs:schema>
                """);
        }
    }

    public void Dispose() => Server.DisposeAsync().AsTask().GetAwaiter().GetResult();

    private static void Write(string root, string path, string text)
    {
        var file = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, text);
    }
}
