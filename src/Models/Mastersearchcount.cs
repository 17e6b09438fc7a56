/*
 * Keyless EF Core result row: a total count for one group type and its name.
 */
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.Models
{
    [Keyless]
    public class Mastersearchcount
    {
        public string grouptype { get; set; }
        public string grouptypename { get; set; }
        public int totalcount { get; set; }
 
    }
}
