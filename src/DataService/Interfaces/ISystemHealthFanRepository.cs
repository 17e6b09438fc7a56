/*
 * Declares sensor and fan inventory reads for a target system, either live or from JSON text. Each
 * read returns a non-nullable sequence.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public interface ISystemHealthFanRepository
    {
        public Task<IEnumerable<SensorInventory>> GetSystemSensor(string systemName, int target_id, string username, string session_id, string group_name);
        /// <summary>
        /// Takes an event_id, a connection id and a sensorFound flag, none of which the sensor read
        /// takes.
        /// </summary>
        public Task<IEnumerable<FanInventory>> GetSystemFan(string systemName, int target_id, string username, string session_id, string group_name, int event_id, string connection_id, bool sensorFound);
        public Task<IEnumerable<FanInventory>> GetSystemFanfromDB(string system_name, int system_id, string json_response2, string user_id);
        public Task<IEnumerable<SensorInventory>> GetSystemSensorfromDB(string system_name, int system_id, string json_response,string user_id);

    }
}
