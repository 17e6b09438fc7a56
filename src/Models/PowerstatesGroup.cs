/*
 * Keyless EF Core row that pairs a power state value with its text and description.
 */
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.Models
{
    [Keyless]
    public class PowerstatesGroup
    {
        public int value {  get; set; }
        public string text { get; set; }
        public string description { get; set; }
    }
}
