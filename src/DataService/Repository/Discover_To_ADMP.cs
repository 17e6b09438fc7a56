using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataService.Repository
{
    /// <summary>The data layers the discovered systems can be stored through.</summary>
    public enum RepositoryServices { DataAccessLayer }

    /// <summary>
    /// Stores what discovery found in the systems table.
    /// </summary>
    public class Discover_To_ADMP
    {
        private readonly IUtilitiesRepository utilitiesRepository;

        public Discover_To_ADMP(IUtilitiesRepository _utilitiesRepository)
        {
            utilitiesRepository = _utilitiesRepository;
        }

        /// <summary>
        /// Inserts each system whose dnsname is not stored yet, and updates the stored one
        /// otherwise, through the caller's context (and so within its transaction).
        /// </summary>
        public async Task Update_Device(List<tblsystems> systems, RepositoryServices dataLayer, string databaseChoice, DbContext context, ILogger<DiscoverRepository> logger)
        {
            foreach (tblsystems system in systems)
            {
                tblsystems? stored = await context.Set<tblsystems>().FirstOrDefaultAsync(s => s.dnsname == system.dnsname);
                if (stored == null)
                {
                    context.Add(system);
                    await utilitiesRepository.AddLogs(LogSeverity.Information, "AMA", "Discover", "System " + system.dnsname + " added", system.dnsname ?? string.Empty, system.username ?? string.Empty);
                }
                else
                {
                    stored.IP = system.IP;
                    stored.OS = system.OS;
                    stored.VendorName = system.VendorName;
                    stored.username = system.username;
                    stored.last_powerstate = system.last_powerstate;
                    stored.lastupdatetime = system.lastupdatetime;
                    logger.LogInformation("System {system} updated", system.dnsname);
                }
            }
            await context.SaveChangesAsync();
        }
    }
}
