/*
 * Holds a report's query string together with its view query.
 */
namespace MelsaNix.Models
{
    public class Reportquery
    {
        public string querystring { get; set; }
        public string viewquery { get; set; }

    }
}
