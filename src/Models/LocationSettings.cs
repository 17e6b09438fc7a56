/*
 * Holds the PostgreSQL and SQL Server connection strings and the name of the selected database.
 */
using Newtonsoft.Json;

namespace MelsaNix.Models
{
    public class LocationSettings
    {
        public string? PostgreSqlConnectionString { get; set; }
        public string? SqlServerConnection { get; set; }
        public string? SelectedDatabase { get; set; }


    }
}
