// Stand-in for System.DirectoryServices' DirectoryEntry (the Windows-only directory client): an
// LDAP path "LDAP://server[/base DN]" (or "LDAP://base DN" on the default server) with optional
// credentials. The LDAP work is done by System.DirectoryServices.Protocols.
using System.DirectoryServices.Protocols;
using System.Net;

namespace System.DirectoryServices;

public class DirectoryEntry : IDisposable
{
    private readonly string? server;
    private readonly string baseDn;
    private readonly NetworkCredential? credential;
    private LdapConnection? connection;

    public DirectoryEntry(string? path) : this(path, null, null)
    {
    }

    public DirectoryEntry(string? path, string? username, string? password)
    {
        string rest = path != null && path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring(7) : path ?? "";
        int slash = rest.IndexOf('/');
        server = slash < 0 ? rest : rest.Substring(0, slash);
        baseDn = slash < 0 ? "" : rest.Substring(slash + 1);
        if (server == "" || server.Contains('='))
        {
            (server, baseDn) = (null, rest);
        }
        credential = string.IsNullOrEmpty(username) ? null : new NetworkCredential(username, password);
    }

    /// <summary>
    /// The connection to the entry's server, bound with its credentials (anonymously without), and
    /// the base DN: the path's, or else the naming context the server announces.
    /// </summary>
    internal (LdapConnection Connection, string BaseDn) Open()
    {
        if (connection == null)
        {
            connection = new LdapConnection(new LdapDirectoryIdentifier(server), credential, credential == null ? AuthType.Anonymous : AuthType.Basic);
            connection.SessionOptions.ProtocolVersion = 3;
            connection.Bind();
        }
        if (baseDn != "")
        {
            return (connection, baseDn);
        }
        var rootDse = (SearchResponse)connection.SendRequest(new SearchRequest("", "(objectClass=*)", SearchScope.Base, "defaultNamingContext", "namingContexts"));
        var attributes = rootDse.Entries[0].Attributes;
        var context = attributes["defaultNamingContext"] ?? attributes["namingContexts"];
        return (connection, (string)context[0]);
    }

    public void Dispose() => connection?.Dispose();
}
