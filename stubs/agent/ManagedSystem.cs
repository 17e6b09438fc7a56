// Part of the management agent stand-in: the state of each system, kept while the stand-in runs.
using System.Collections.Concurrent;
using System.Net;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    private static readonly ConcurrentDictionary<string, ManagedSystem> systems = new(StringComparer.OrdinalIgnoreCase);

    public string Name { get; }
    public IPAddress Address { get; }

    private ManagedSystem(string name, IPAddress address)
    {
        Name = name;
        Address = address;
    }

    /// <summary>
    /// The system of that name or address, when it resolves to this machine; otherwise null.
    /// </summary>
    public static ManagedSystem? Find(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }
        if (systems.TryGetValue(name, out var known))
        {
            return known;
        }
        IPAddress? address;
        try
        {
            address = IPAddress.TryParse(name, out var parsed) ? parsed : Dns.GetHostAddresses(name).FirstOrDefault(IPAddress.IsLoopback);
        }
        catch (System.Net.Sockets.SocketException)
        {
            return null;
        }
        return address != null && IPAddress.IsLoopback(address) ? systems.GetOrAdd(name, n => new ManagedSystem(n, address)) : null;
    }
}
