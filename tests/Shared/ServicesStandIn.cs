using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Zalvavia.StandIn.Services;

namespace Zalvavia.Testing;

/// <summary>
/// Runs the stand-in for the suite's back-end services and the docuBridge server
/// (stubs/ZalvaviaServices) in the test process on a free port of 127.0.0.1, and puts into a config
/// root what the README has a user put there: the settings shipped beside the stand-in
/// (Foundation/CurrentConfig: servicehosts.xml, here with that port, serviceretry.xml,
/// serviceauth.xml) and a new system certificate (zalvavia-system.pfx, for the internal tokens). The
/// schemas they are checked against ship in config/. The test puts its data (users, templates,
/// dictionaries ...) into <see cref="Server"/>, or starts it with a data file.
/// </summary>
public sealed class ServicesStandIn : IDisposable
{
    /// <summary>The stand-in's example data file (stubs/ZalvaviaServices/example-data.json).</summary>
    public static readonly string ExampleData = Path.Combine(AppContext.BaseDirectory, "StandIn", "example-data.json");

    public StandInServer Server { get; }

    /// <summary>The address of every service, e.g. http://127.0.0.1:5123/.</summary>
    public Uri BaseAddress { get; }

    public ServicesStandIn(string configRoot, string? dataFile = null)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        Server = new StandInServer(dataFile == null ? ["--urls", $"http://127.0.0.1:{port}"] : ["--urls", $"http://127.0.0.1:{port}", "--data", dataFile]);
        Server.App.StartAsync().GetAwaiter().GetResult();

        var settings = Path.Combine(AppContext.BaseDirectory, "StandIn");
        foreach (var file in Directory.EnumerateFiles(Path.Combine(settings, "Foundation"), "*.xml", SearchOption.AllDirectories))
        {
            var target = Path.Combine(configRoot, Path.GetRelativePath(settings, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            var document = XDocument.Load(file);
            foreach (var endpoint in document.Descendants("public"))
                endpoint.SetAttributeValue("port", port);
            document.Save(target);
        }
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Zalvavia test system", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        File.WriteAllBytes(Path.Combine(configRoot, "Foundation/CurrentConfig/zalvavia-system.pfx"), certificate.Export(X509ContentType.Pkcs12));
    }

    public void Dispose() => Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
}
