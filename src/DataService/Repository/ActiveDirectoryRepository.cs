/*
 * Reads computer accounts from Active Directory and turns them into ComputerInfo objects. Both
 * public methods get a search root from BuildSearchPath and bind to it through GetDirectoryEntry.
 * They then run a DirectorySearcher on the thread pool and pass each result through
 * MapSearchResultToComputerInfo, which reads attributes with GetPropertyValue. Connection settings
 * are read once in the constructor and shared by every call. Errors are logged, not thrown, so
 * callers always get a list back, which may be empty or partial.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.DirectoryServices;
using System.Text;

namespace MelsaNix.DataService.Repository
{
    public class ActiveDirectoryRepository : IActiveDirectoryService
    {
        private readonly ILogger<ActiveDirectoryRepository> _logger;

        private readonly string _ldapPath;
        private readonly string _username;
        private readonly string _password;
        private readonly string _defaultOU;

        public ActiveDirectoryRepository(IConfiguration configuration, ILogger<ActiveDirectoryRepository> logger)
        {
            // Missing configuration keys become empty strings, which is why the helpers test with
            // IsNullOrEmpty. An empty Username or Password makes GetDirectoryEntry bind without
            // explicit credentials.
            _ldapPath = configuration["ActiveDirectory:LdapPath"] ?? string.Empty;
            _defaultOU = configuration["ActiveDirectory:DefaultOU"] ?? string.Empty;
            _username = configuration["ActiveDirectory:Username"] ?? string.Empty;
            _password = configuration["ActiveDirectory:Password"] ?? string.Empty;
            _logger = logger;
        }

        /// <summary>
        /// Retrieves all computer objects from Active Directory
        /// </summary>
        /// <param name="ouPath">Optional OU path to search within</param>
        /// <returns>List of ComputerInfo objects</returns>
        public async Task<List<ComputerInfo>> GetAllComputers(string? ouPath = null)
        {
            List<ComputerInfo> computers = new List<ComputerInfo>();

            try
            {
                // DirectorySearcher works synchronously, so the whole search runs inside Task.Run.
                // The list is filled on the worker thread and is returned only after the await
                // completes.
                await Task.Run(() =>
                {

                    string searchPath = BuildSearchPath(ouPath);
                    using (DirectoryEntry directoryEntry = GetDirectoryEntry(searchPath))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry))
                        {
                            // Filter for computer objects only
                            searcher.Filter = "(&(objectClass=computer))";
                            // Loads only the five attributes that the mapper reads.
                            searcher.PropertiesToLoad.AddRange(new[]
                            {
                    "name", "distinguishedName", "operatingSystem",
                    "lastLogon","userAccountControl"
                });

                            // SearchResultCollection is disposed here because it holds unmanaged
                            // directory resources.
                            using (SearchResultCollection results = searcher.FindAll())
                            {
                                foreach (SearchResult result in results)
                                {
                                    ComputerInfo? computerInfo = MapSearchResultToComputerInfo(result);
                                    // A null means that entry failed to map. It is skipped so that
                                    // one bad object does not end the loop.
                                    if (computerInfo != null)
                                    {
                                        computers.Add(computerInfo);
                                    }
                                }
                            }
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                // Any bind, search or enumeration error lands here. Only the message is logged,
                // and the method returns whatever was collected before the failure, which may be
                // an empty list.
                _logger.LogError($"Error {ex.Message}");

            }

            return computers;
        }

        /// <summary>
        /// Searches for computers by a specific term
        /// </summary>
        /// <param name="searchTerm">The term to search for in computer names</param>
        /// <param name="ouPath">Optional OU path to search within</param>
        /// <returns>List of ComputerInfo objects</returns>
        public async Task<List<ComputerInfo>> SearchComputers(string searchTerm, string? ouPath = null)
        {
            List<ComputerInfo> computers = new List<ComputerInfo>();

            try
            {
                await Task.Run(() =>
                {
                    string searchPath = BuildSearchPath(ouPath);
                    using (DirectoryEntry directoryEntry = GetDirectoryEntry(searchPath))
                    {
                        // The term is escaped before it is placed between the wildcards, so it
                        // matches as a plain substring of name. For example, PC(1)* becomes
                        // PC\281\29\2a, which gives the filter
                        // (&(objectClass=computer)(name=*PC\281\29\2a*)).
                        using (DirectorySearcher searcher = new DirectorySearcher(directoryEntry))
                        {
                            // Filter for computer objects with name containing search term
                            searcher.Filter = $"(&(objectClass=computer)(name=*{EscapeLdapFilterValue(searchTerm)}*))";
                            searcher.PropertiesToLoad.AddRange(new[]
                            {
                    "name", "distinguishedName", "operatingSystem",
                    "lastLogon","userAccountControl"
                });

                            using (SearchResultCollection results = searcher.FindAll())
                            {
                                foreach (SearchResult result in results)
                                {
                                    ComputerInfo? computerInfo = MapSearchResultToComputerInfo(result);
                                    if (computerInfo != null)
                                    {
                                        computers.Add(computerInfo);
                                    }
                                }
                            }
                        }
                    }
                });

            }
            catch (Exception ex)
            {
                _logger.LogError($"Error {ex.Message}");
               
            }

            return computers;
        }

        #region Private Helper Methods

        /// <summary>
        /// Gets a DirectoryEntry with optional credentials
        /// </summary>
        private DirectoryEntry GetDirectoryEntry(string searchPath)
        {
            // Falls back to the configured LdapPath when searchPath is empty.
            string path = string.IsNullOrEmpty(searchPath) ? _ldapPath : searchPath;

            // Credentials are passed only when both username and password are set. Otherwise the
            // entry binds under the security context of the running process.
            if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
            {
                return new DirectoryEntry(path);
            }
            else
            {
                return new DirectoryEntry(path, _username, _password);
            }
        }

        /// <summary>
        /// Builds the search path based on OU path
        /// </summary>
        private string BuildSearchPath(string? ouPath)
        {
            if (string.IsNullOrEmpty(ouPath))
            {
                return string.IsNullOrEmpty(_defaultOU) ? _ldapPath : $"LDAP://{_defaultOU}";
            }

            // If ouPath already contains LDAP://, use it as is
            if (ouPath.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                return ouPath;
            }

            // Otherwise, prepend LDAP://
            return $"LDAP://{ouPath}";
        }

        /// <summary>
        /// Escapes special characters of a value used inside an LDAP search filter
        /// </summary>
        private static string EscapeLdapFilterValue(string? value)
        {
            // Null or empty input gives an empty string, so the substring filter is built with
            // nothing between its wildcards.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                // Backslash, asterisk, both parentheses and NUL are each replaced by a backslash
                // followed by their two-digit hex code. All other characters are copied unchanged.
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Maps a SearchResult to ComputerInfo object
        /// </summary>
        private ComputerInfo? MapSearchResultToComputerInfo(SearchResult searchResult)
        {
            // Any exception while mapping returns null, and both callers treat null as a signal to
            // skip the entry.
            try
            {
                ComputerInfo computerInfo = new ComputerInfo
                {
                    Name = GetPropertyValue(searchResult, "name"),
                    DistinguishedName = GetPropertyValue(searchResult, "distinguishedName"),
                    OperatingSystem = GetPropertyValue(searchResult, "operatingSystem"),
                };

                // Parse last logon time
                string lastLogonStr = GetPropertyValue(searchResult, "lastLogon");
                // lastLogon holds a Windows file time counted in 100-nanosecond ticks, which
                // DateTime.FromFileTime converts to local time. An absent or non-numeric value
                // leaves LastLogon unset.
                if (long.TryParse(lastLogonStr, out long lastLogon))
                {
                    computerInfo.LastLogon = DateTime.FromFileTime(lastLogon);
                }

                // Determine if computer is enabled based on userAccountControl
                string uacStr = GetPropertyValue(searchResult, "userAccountControl");
                // A missing or non-numeric userAccountControl leaves Enabled unset.
                if (int.TryParse(uacStr, out int uac))
                {
                    // Example: 4098 & 2 = 2, so Enabled is false; 4096 & 2 = 0, so Enabled is
                    // true.
                    computerInfo.Enabled = (uac & 2) == 0; // Flag 2 indicates disabled account
                }

                return computerInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a property value from SearchResult, returns empty string if not found
        /// </summary>
        private string GetPropertyValue(SearchResult searchResult, string propertyName)
        {
            // Only the first value of a multi-valued attribute is returned. An attribute with no
            // values gives an empty string.
            if (searchResult.Properties[propertyName].Count > 0)
            {
                return searchResult.Properties[propertyName][0].ToString();
            }
            return string.Empty;
        }

        #endregion Private Helper Methods
    }
}
