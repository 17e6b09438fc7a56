/*
 * IPRange holds a named start and end address as plain strings with no parsing, and IPInfo groups
 * such ranges under a domain name.
 */
using System.Collections.Generic;

namespace MelsaNix.Models
{
    public class IPRange
    {
        public int IPRangeId { get; set; }
        public string? IPRangeName { get; set; }
        public string? IPRangeFrom { get; set; }
        public string? IPRangeTo { get; set; }


    }
    public class IPInfo
    {
        public string? DomainName { get; set; }
        public List<IPRange>? iPRange { get; set; }
    }
}
