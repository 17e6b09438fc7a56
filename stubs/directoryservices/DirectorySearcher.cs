// Stand-in for System.DirectoryServices' DirectorySearcher, SearchResultCollection, SearchResult and
// its property collection (the Windows-only directory client): a subtree search under a
// DirectoryEntry, done by System.DirectoryServices.Protocols.
using System.Collections.Specialized;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices;

public class DirectorySearcher : IDisposable
{
    private readonly DirectoryEntry searchRoot;

    public DirectorySearcher(DirectoryEntry searchRoot) => this.searchRoot = searchRoot;

    public string Filter { get; set; } = "(objectClass=*)";

    /// <summary>The attributes each result carries; none named gives all of them.</summary>
    public StringCollection PropertiesToLoad { get; } = new StringCollection();

    public SearchResultCollection FindAll()
    {
        var (connection, baseDn) = searchRoot.Open();
        var response = (SearchResponse)connection.SendRequest(new SearchRequest(baseDn, Filter, SearchScope.Subtree, PropertiesToLoad.Cast<string>().ToArray()));
        var results = new SearchResultCollection();
        foreach (SearchResultEntry entry in response.Entries)
        {
            results.Add(new SearchResult(entry));
        }
        return results;
    }

    public void Dispose()
    {
    }
}

public class SearchResultCollection : List<SearchResult>, IDisposable
{
    public void Dispose()
    {
    }
}

public class SearchResult
{
    public SearchResult(SearchResultEntry entry) => Properties = new ResultPropertyCollection(entry);

    public ResultPropertyCollection Properties { get; }
}

public class ResultPropertyCollection
{
    private readonly SearchResultEntry entry;

    public ResultPropertyCollection(SearchResultEntry entry) => this.entry = entry;

    /// <summary>The values of an attribute as text; none when the entry lacks it.</summary>
    public IReadOnlyList<object> this[string name] => entry.Attributes[name]?.GetValues(typeof(string)) ?? Array.Empty<object>();
}
