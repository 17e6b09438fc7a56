/*
 * Keyless EF Core row of totals: groups, systems, connected systems, software added and unused,
 * errors, warnings and information entries, and reports, with recent-addition and periodic counts.
 */
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.Models
{
    [Keyless]
    public class Summarydetails
    {
        /// <summary>
        /// Every count is a long, so totals above 2,147,483,647 still fit.
        /// </summary>
        public long totalgroups { get; set; }
        public long recentlyaddedgroups { get; set; }
        public long totalsystems { get; set; }
        public long connectedsystems { get; set; }
        public long recentlyaddedsoftwares { get; set; }
        public long totaladdedsoftwares { get; set; }
        public long totalunusedsoftwares { get; set; }
        public long totalerrors { get; set; }
        public long totalwarnings { get; set; }
        public long totalinformation { get; set; }
        public long totalreports { get; set; }
        public long recentlyaddedreports { get; set; }
        public long periodicreports { get; set; }
    }
}
