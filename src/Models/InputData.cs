/*
 * Request payload carrying a connection string, an authentication id as text, JSON text and a
 * database name.
 */
namespace MelsaNix.Models
{
    public class InputData
    {
        public string connectionString { get; set; }
        public string authenticationID { get; set; }
        public string json { get; set; }
        public string selectedDatabase { get; set; }
    }
}
