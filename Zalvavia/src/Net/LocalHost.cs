/*
 * Caches the DNS entry for this machine's host name, and answers whether addresses or host names
 * refer to the local machine. The entry is resolved on first use under a lock and dropped whenever
 * the network address change event fires, so the next access resolves it again.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zalvavia.Net;

public static class LocalHost
{
    private static readonly object _sync = new();
    private static IPHostEntry _entry;

    static LocalHost()
    {
        NetworkChange.NetworkAddressChanged += (s, e) =>
        {
            lock (_sync)
                _entry = null;
        };
    }

    public static IPHostEntry DnsEntry
    {
        get
        {
            lock (_sync)
                return _entry ??= Dns.GetHostEntry(Dns.GetHostName());
        }
    }

    public static string Name => DnsEntry.HostName;

    public static IPAddress Ip4Address => DnsEntry.AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);

    public static string[] Aliases => DnsEntry.Aliases;

    public static IPAddress[] AddressList => DnsEntry.AddressList;

    public static bool IsLocalHost(this IPAddress address)
    {
        return IPAddress.IsLoopback(address) || address.Equals(IPAddress.IPv6Loopback) || DnsEntry.AddressList.Contains(address);
    }

    public static bool IsLocalHost(string hostName)
    {
        // Cheap name comparisons come first, and the name is resolved over DNS only if they all
        // fail.
        if (Environment.MachineName.Equals(hostName, StringComparison.OrdinalIgnoreCase))
            return true;
        if (DnsEntry.HostName.Equals(hostName, StringComparison.OrdinalIgnoreCase))
            return true;
        if (DnsEntry.Aliases.Any(alias => alias.Equals(hostName, StringComparison.OrdinalIgnoreCase)))
            return true;

        try
        {
            // A name counts as local when every address it resolves to is local; a lookup failure
            // gives false.
            if (Dns.GetHostEntry(hostName).AddressList.All(ip => IsLocalHost(ip)))
                return true;
        }
        catch { }

        return false;
    }

    public static IPHostEntry GetDnsEntry(this IPAddress address)
    {
        // Local addresses reuse the cached entry instead of a reverse lookup; any other lookup
        // error returns null.
        if (IsLocalHost(address)) return DnsEntry;

        try
        {
            return Dns.GetHostEntry(address);
        }
        catch
        {
            return null;
        }
    }
}
