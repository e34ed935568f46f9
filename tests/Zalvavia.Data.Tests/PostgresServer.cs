/*
 * Runs a throwaway PostgreSQL cluster as an xUnit class fixture and stops it in Dispose. The
 * constructor finds the highest installed server version, makes a data folder and picks a free
 * loopback port. It then runs initdb and pg_ctl start through RunServer, which switches to the
 * postgres user when the process runs as root. Run executes each program with its output drained
 * and throws on a nonzero exit code.
 */
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Zalvavia.Data.Tests;

/// <summary>
/// A private PostgreSQL cluster for the tests: made in a temporary folder with the installed
/// server's initdb (Debian package postgresql), listening on a free port of 127.0.0.1 only, and
/// removed afterwards. Run as root, the server runs as the user postgres.
/// </summary>
public sealed class PostgresServer : IDisposable
{
    private readonly string _bin;
    private readonly string _data;

    public PostgresServer()
    {
        // Folder names under /usr/lib/postgresql are parsed as integers and the highest is taken;
        // int.Parse throws on a folder whose name is not a number.
        _bin = Directory.GetDirectories("/usr/lib/postgresql").OrderByDescending(d => int.Parse(Path.GetFileName(d))).First() + "/bin/";
        _data = Directory.CreateTempSubdirectory("pgtest").FullName;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // Root created the data folder, but initdb runs as postgres, so postgres must own the
        // folder first.
        if (Environment.UserName == "root") Run("chown", "postgres", _data);
        // Trust authentication lets the tests connect with no password, and --no-sync skips the
        // final disk flush.
        RunServer("initdb", "-D", _data, "-U", "postgres", "-A", "trust", "--no-sync");
        RunServer("pg_ctl", "-D", _data, "-l", _data + "/log", "-w", "-o", $"-p {port} -k {_data} -c listen_addresses=127.0.0.1 -c fsync=off", "start");
        ConnectionString = new ConnectionStringSettings("test", $"Host=127.0.0.1;Port={port};Username=postgres;Database=postgres", "Npgsql");
    }

    public ConnectionStringSettings ConnectionString { get; }

    public void Dispose()
    {
        // -m immediate stops without waiting for clients. The whole folder, including the log, is
        // then deleted.
        RunServer("pg_ctl", "-D", _data, "-m", "immediate", "stop");
        Directory.Delete(_data, true);
    }

    private void RunServer(string program, params string[] arguments)
    {
        if (Environment.UserName == "root")
            Run("runuser", new[] { "-u", "postgres", "--", _bin + program }.Concat(arguments).ToArray());
        else
            Run(_bin + program, arguments);
    }

    private static void Run(string program, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments) startInfo.ArgumentList.Add(argument);
        using var process = Process.Start(startInfo)!;
        // Stderr is read asynchronously while stdout is drained synchronously, so neither pipe can
        // fill up and stall the child before WaitForExit.
        var error = process.StandardError.ReadToEndAsync();
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0) throw new InvalidOperationException($"{program} failed: {error.Result}");
    }
}
