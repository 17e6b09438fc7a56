/*
 * Pairs an IPv4 address string with an element name and an instance number. The only constructor
 * requires all three values.
 */
namespace MelsaNix.Models
{
    public class IPinterface
    {
        public string IPv4Address { get; set; }
        public string ElementName { get; set; }
        public int InstanceNumber { get; set; }

        public IPinterface(string ipv4Address, string elementName, int instanceNumber)
        {
            IPv4Address = ipv4Address;
            ElementName = elementName;
            InstanceNumber = instanceNumber;
        }
    }
}
