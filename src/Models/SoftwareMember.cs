/*
 * One installed software member. It holds an element name and a version as both a string and
 * major, minor, revision and build numbers. It also holds identity info, manufacturer, operational
 * status, classifications and targeted operating systems.
 */
using MelsaNix.Helper;

namespace MelsaNix.Models 
{
    public class SoftwareMember
    {

        /// <summary>
        /// Sets only the element name, version string and instance number. The numeric version
        /// parts stay 0 and the other strings stay null, so VersionString and the numbers need not
        /// agree.
        /// </summary>
        public SoftwareMember(string elementName, string versionString, int instanceNumber)
        {
            ElementName = elementName;
            VersionString = versionString;
            InstanceNumber = instanceNumber;
        }

        public string _odata_id { get; set; }

        public string odatatype { get; set; }

        public int BuildNumber { get; set; }

        public string? ElementName { get; set; }

        public string? IdentityInfoType { get; set; }

        public string? IdentityInfoValue { get; set; }

        public string? InstanceID { get; set; }

        public int InstanceNumber { get; set; }

        public string? IsEntity { get; set; }

        public int MajorVersion { get; set; }

        public string? Manufacturer { get; set; }

        public int MinorVersion { get; set; }

        public string? Name { get; set; }

        public List<string>? OperationalStatus { get; set; }

        public int RevisionNumber { get; set; }

        public List<string> SoftwareClassifications { get; set; }
        public string? TargetedOperatingSystems { get; set; }

        public string? VersionString { get; set; }

    }
}
