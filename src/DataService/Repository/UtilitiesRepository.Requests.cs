using System.Buffers.Binary;
using System.Net;

namespace MelsaNix.DataService.Repository
{
    public partial class UtilitiesRepository
    {
        public Task<string> RestRequestAsync(HttpWebRequest request, string command, string username, int eventId = 0, string mode = "")
        {
            return RestRequestAsync(request, command);
        }

        /// <summary>
        /// Every IPv4 address from startIp to endIp, both included; empty when the end comes first.
        /// </summary>
        public List<string> GetIpRange(string startIp, string endIp)
        {
            uint start = BinaryPrimitives.ReadUInt32BigEndian(IPAddress.Parse(startIp).GetAddressBytes());
            uint end = BinaryPrimitives.ReadUInt32BigEndian(IPAddress.Parse(endIp).GetAddressBytes());
            var addresses = new List<string>();
            for (ulong n = start; n <= end; n++)
            {
                byte[] address = new byte[4];
                BinaryPrimitives.WriteUInt32BigEndian(address, (uint)n);
                addresses.Add(new IPAddress(address).ToString());
            }
            return addresses;
        }
    }
}
