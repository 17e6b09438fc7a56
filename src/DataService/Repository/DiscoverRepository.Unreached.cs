using MelsaNix.Models;
using Npgsql;
using System.Data;

namespace MelsaNix.DataService.Repository
{
    // Members that only code reached by no route calls (range discovery by batches, directory
    // discovery of DiscoverRepository.DirectoryDiscovery.cs, the Redfish and in-band readers):
    // the fewest lines that let that code compile.
    public partial class DiscoverRepository
    {
        /// <summary>
        /// Each of these members throws NotImplementedException when called, so any call fails at
        /// run time instead of returning a default.
        /// </summary>
        private Task<bool> IsHostReachable(string ipAddress) => throw new NotImplementedException();
        private Task<SystemInfoDetails?> discoverOOB(string username, int id, string ipAddress, DateTime currentTime) => throw new NotImplementedException();
        private Task<SystemInfoDetails?> getSystemInfo(string systemName, string source, string username, string domainName, int acceptSelfSigned) => throw new NotImplementedException();
        private string? GetHostnameFromSoftware(string systemName, string username) => throw new NotImplementedException();
    }

    /// <summary>
    /// Carries only a message, so anything that catches it gets no inner exception.
    /// </summary>
    public class ConnectorException : Exception
    {
        public ConnectorException(string message) : base(message) { }
    }

    public static class PgSqlConnectionHelper
    {
        /// <summary>
        /// Throws NotImplementedException like the members above; no procedure is run.
        /// </summary>
        public static Task<DataTable> ExecuteDataTableAsync(string procedure, CommandType commandType, NpgsqlConnection connection, NpgsqlTransaction transaction, object parameters) => throw new NotImplementedException();
    }

    public class tblSPGetTargetList
    {
        public int instance_id { get; set; }
        public string? username { get; set; }
        public string? password { get; set; }
        public string? ip_address { get; set; }
        public string? name { get; set; }
    }

    public class GroupPowerStatesResponseclass
    {
    }
}
