using MelsaNix.DataService.Interfaces;
using MelsaNix.Source_Files;

namespace MelsaNix.Service
{
    /// <summary>
    /// The hardware configuration of systems, as the agent reports it.
    /// </summary>
    public class HardwareConfigurationRepository
    {
        private readonly IUtilitiesRepository utilitiesRepository;

        public HardwareConfigurationRepository(IDBSelector context, ILogger logger, IUtilitiesRepository _utilitiesRepository)
        {
            utilitiesRepository = _utilitiesRepository;
        }

        /// <summary>
        /// The agent's reply on the Onboard Administrator of the system's enclosure: its "error" when
        /// the system has none.
        /// </summary>
        public Task<string> GetBMOType(string systemName, string mode, int target_id, string username, int eventId)
        {
            return utilitiesRepository.GetvalidJSON(username, 0, systemName, Global.getbmotype, string.Empty, 0);
        }
    }
}
