/*
 * Turns sections of a parsed discovery JSON document into flat inventory rows for one target
 * system. Each method reads one named section (bios, bootconfig, computersystem, dhcpclient,
 * dnsclient) and walks its Members array. For each member it writes one tblinventory row per
 * listed property, tagged with the target id, a section header, the property name as key, the
 * value as text and the given timestamp. Every method appends to the shared lstInventory and
 * returns that same list; none of them clears it, so rows from one section stay in the list for
 * the next. Array values are either expanded into several rows or joined into one comma-separated
 * row, depending on the section.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Reads jsonObj["bios"].Members and adds "Bios" rows for each member's scalar identity
        /// properties and, through BIOSAttributes, for each attribute's name, read-only flag and
        /// value lists. A missing or empty bios section, or one without Members, adds nothing and
        /// returns lstInventory as it was. Any failure while reading is rethrown as an
        /// ArgumentException carrying only the original message.
        /// </summary>
        private async Task<List<tblinventory>> fnbios(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                // j is the member's position in Members and becomes the instance_id of every row
                // from that member, so rows from the second member carry 1. It counts members, not
                // rows.
                int j = 0;
                // HasValues turns away an empty bios object as well as a missing one, so neither
                // reaches the casts below.
                if (jsonObj["bios"] != null && jsonObj["bios"].HasValues)
                {
                    JObject biosObj = (JObject)jsonObj["bios"];
                    if (biosObj != null)
                    {
                        JArray Members = (JArray)biosObj["Members"];
                        JArray attributes = new JArray();

                        if (Members != null)
                        {
                            foreach (JToken item in Members)
                            {
                                // Each child of a member is cast to JProperty, so each member must
                                // be a JSON object; properties not named in the switch are
                                // skipped.
                                foreach (JToken row in item)
                                {
                                    switch (((JProperty)row).Name)
                                    {
                                        case "BIOSAttributes":
                                            attributes = new JArray();
                                            switch (((JProperty)row).Value.Type)
                                            {
                                                case JTokenType.Array:
                                                    // Only an array fills the attribute list. Any other
                                                    // token type leaves it empty, so a member without
                                                    // an array of its own writes no attribute rows.
                                                    attributes = (JArray)((JProperty)row).Value;
                                                    break;
                                                case JTokenType.String:
                                                    break;
                                            }

                                            // Each attribute is itself an object. All rows from
                                            // every attribute of one member share the same
                                            // instance_id j, so attributes are told apart only by
                                            // their AttributeName rows and their order in the
                                            // list.
                                            foreach (JToken nrow in attributes)
                                            {
                                                foreach (JToken kvpset in nrow)
                                                {
                                                    string pname = ((JProperty)kvpset).Name;

                                                    // The three value-list properties are expanded: the
                                                    // outer loop reaches the property's value and the
                                                    // inner loop its elements, giving one row per
                                                    // element with the list name as key. For example
                                                    // "PossibleValues": ["A","B"] adds the two rows
                                                    // PossibleValues=A and PossibleValues=B; an empty
                                                    // array or a plain string value has no child
                                                    // elements and adds none.
                                                    if(pname== "CurrentValues" || pname== "PendingValues" || pname== "PossibleValues")
                                                    {
                                                        foreach(JToken kvpset1 in kvpset)
                                                        {
                                                            foreach(JToken kvpset2 in kvpset1)
                                                            {
                                                                // Value<string>() converts each element to text, so
                                                                // numbers and booleans are stored as their string
                                                                // form.
                                                                string val=kvpset2.Value<string>();

                                                                tblinventory attrow = new tblinventory()
                                                                {
                                                                    system_id = target_id,
                                                                    instance_id = j,
                                                                    header = "Bios",
                                                                    key = pname,
                                                                    value = val,
                                                                    date_updated = currentTime,
                                                                };
                                                                lstInventory.Add(attrow);
                                                            }
                                                           
                                                        }
                                                        continue;
                                                    }

                                                    // The row stores the property name as key and the
                                                    // attribute's name or read-only flag as value.
                                                    if (pname == "AttributeName" || pname == "IsReadOnly")
                                                    {
                                                        tblinventory attrow = new tblinventory()
                                                        {
                                                            system_id = target_id,
                                                            instance_id = j,
                                                            header = "Bios",
                                                            key = pname,
                                                            value = ((JValue)((JProperty)kvpset).Value).Value?.ToString(),
                                                            date_updated = currentTime,
                                                        };
                                                        lstInventory.Add(attrow);
                                                    }
                                                } 
                                            }break;

                                        // Scalar properties of the member become one row each. The
                                        // value is cast to JValue, so JSON null gives a null
                                        // value, while an object or array value throws and ends
                                        // the whole call through the catch.
                                        case "BIOSName":
                                        case "SoftwareElementID":
                                        case "Manufacturer":
                                        case "Version":
                                        case "SoftwareElementState":
                                        case "TargetOperatingSystem":
                                            tblinventory trow = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = j,
                                                header = "Bios",
                                                key =((JProperty)row).Name,
                                                value = ((JValue)((JProperty)row).Value).Value?.ToString(),
                                                date_updated = currentTime,
                                            };
                                            lstInventory.Add(trow);
                                            break;
                                    }
                                }
                                j++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Rewrapping keeps only the message, so callers see an ArgumentException whatever
                // the original exception type was, with no inner exception.
                throw new ArgumentException(ex.Message);
            }

        }

        /// <summary>
        /// Reads jsonObj["bootconfig"].Members and adds "Boot Config" rows for a fixed set of
        /// configuration properties, with instance_id set to the member's position. A BootDevices
        /// array collapses into a single row whose value is the comma-joined Name of each device;
        /// scalar properties give one row each. Failures are rethrown as a plain Exception carrying
        /// only the message.
        /// </summary>
        private async Task<List<tblinventory>> fnBootConfig(JObject jsonObj, int target_id, DateTime currentTime)
        {

            try
            {
                CommandError cmdErr = new CommandError();
                int j = 0;

                tblinventory row = new tblinventory();
                // Collects the device names of one member's BootDevices. It is declared outside
                // the member loop, so it has to be emptied after each join.
                List<string> bootconfigList = new List<string>();

                // A missing or empty bootconfig section, or one without Members, skips straight to
                // returning the list unchanged.
                if (jsonObj["bootconfig"] != null && jsonObj["bootconfig"].HasValues)
                {
                    JObject subObj = (JObject)jsonObj["bootconfig"];
                    if (subObj != null)
                    {

                        JArray Members = (JArray)subObj["Members"];
                        if (Members != null)
                        {
                            foreach (JToken item in Members)
                            {
                                foreach (JToken row1 in item)
                                {
                                    // Properties outside this list are ignored; the inner switch
                                    // then picks how the value is turned into text by its JSON
                                    // type.
                                    switch (((JProperty)row1).Name)
                                    {
                                        case "ElementName":
                                        case "EnabledState":
                                        case "InstanceId":
                                        case "IsCurrentConfiguration":
                                        case "IsDefaultConfiguration":
                                        case "IsNextConfiguration":
                                        case "IsNextSingleConfiguration":
                                        case "BootDevices":

                                            switch (((JProperty)row1).Value.Type)
                                            {
                                                case JTokenType.Array:
                                                    // Only BootDevices is expanded here; the name is
                                                    // checked again because every listed property with
                                                    // an array value lands in this case.
                                                    if (((JProperty)row1).Name == "BootDevices")
                                                    {
                                                        // Reads the same array again through the member
                                                        // object. Each device is walked property by property
                                                        // and only Name is kept, so a device without Name
                                                        // adds nothing to the list.
                                                        foreach (JToken r in (JArray)item["BootDevices"])
                                                        {
                                                            foreach (JToken rowBootConfig in r)
                                                            {
                                                                switch (((JProperty)rowBootConfig).Name)
                                                                {
                                                                    case "Name":
                                                                        bootconfigList.Add(((JValue)((JProperty)rowBootConfig).Value).Value?.ToString());
                                                                        break;
                                                                }
                                                            }
                                                        }
                                                        // Joins the names with commas into the class member
                                                        // selectedbootconfigListValue, e.g. devices named
                                                        // "A" and "B" give "A,B". A device whose Name is
                                                        // JSON null adds null, which String.Join writes as
                                                        // an empty entry, as in "A,".
                                                        selectedbootconfigListValue = String.Join(",", bootconfigList);

                                                        // A fresh list, so the next member's BootDevices do
                                                        // not include this member's names.
                                                        bootconfigList = new List<string>();

                                                        // One row per BootDevices property, keyed
                                                        // BootDevices, written even when the array holds no
                                                        // devices.
                                                        row = new tblinventory()
                                                        {

                                                            system_id = target_id,
                                                            instance_id = j,
                                                            header = "Boot Config",
                                                            key = ((JProperty)row1).Name,
                                                            value = selectedbootconfigListValue,
                                                            date_updated = currentTime,

                                                        };

                                                        ((List<tblinventory>)lstInventory).Add(row);

                                                    }
                                                    else
                                                    {
                                                        row = new tblinventory()
                                                        {

                                                            system_id = target_id,
                                                            instance_id = j,
                                                            header = "Boot Config",
                                                            key = ((JProperty)row1).Name,
                                                            value = ((JValue)((JProperty)row1).Value).Value?.ToString(),
                                                            date_updated = currentTime,

                                                        };
                                                        ((List<tblinventory>)lstInventory).Add(row);
                                                    }

                                                    break;
                                                // Scalar values are cast to JValue and stored as
                                                // text; a JSON null stays null.
                                                default:
                                                    row = new tblinventory()
                                                    {

                                                        system_id = target_id,
                                                        instance_id = j,
                                                        header = "Boot Config",
                                                        key = ((JProperty)row1).Name,
                                                        value = ((JValue)((JProperty)row1).Value).Value?.ToString(),
                                                        date_updated = currentTime,


                                                    };
                                                    ((List<tblinventory>)lstInventory).Add(row);
                                                    break;

                                            }
                                                    break;

                                            
                                    }
                                }
                                // Incremented once per member, so instance_id follows the member's
                                // index in Members even for members that wrote no rows.
                                j++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception type and its inner
                // exception are not.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Reads jsonObj["computersystem"].Members and adds "Computer System" rows for a fixed set
        /// of system and power properties. The three power-capability arrays are each joined into
        /// one comma-separated row; the other listed properties are stored as scalar text. Failures
        /// are rethrown as a plain Exception with the original message.
        /// </summary>
        private async Task<List<tblinventory>> fnComputerSystem(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                CommandError cmdErr = new CommandError();
                tblinventory row = new tblinventory();
                int j = 0;

                // Gathers the elements of one array property at a time. It is replaced by a new
                // list after each join, so values never carry over between properties or members.
                List<string> powerStates = new List<string>();

                if (jsonObj["computersystem"] != null && jsonObj["computersystem"].HasValues)
                {
                    JObject compObj = (JObject)jsonObj["computersystem"];
                    if (compObj != null)
                    {
                        JArray Members = (JArray)compObj["Members"];
                        if (Members != null)
                        {
                            foreach (JToken item in Members)
                            {
                                foreach (JToken row1 in item)
                                {
                                    switch (((JProperty)row1).Name)
                                    {
                                        case "ElementName":
                                        case "EnabledState":
                                        case "Name":
                                        case "PrimaryOwnerContact":
                                        case "RequestedState":
                                        case "RequestedPowerState":
                                        case "AvailableRequestedPowerStates":
                                        case "SupportedPowerChangeCapabilities":
                                        case "SupportedPowerStates":

                                            switch (((JProperty)row1).Value.Type)
                                            {
                                                // The when guard sends only these three names with
                                                // array values here; every other listed property
                                                // goes to default.
                                                case JTokenType.Array when ((JProperty)row1).Name == "AvailableRequestedPowerStates" || ((JProperty)row1).Name == "SupportedPowerChangeCapabilities" || ((JProperty)row1).Name == "SupportedPowerStates":

                                                    // Each branch re-reads the array by name from the
                                                    // member, which is the same token as row1's value,
                                                    // and converts every element with Value<string>(),
                                                    // so numbers are stored as their text.
                                                    if (((JProperty)row1).Name == "AvailableRequestedPowerStates")
                                                    {
                                                        foreach (JToken r in (JArray)item["AvailableRequestedPowerStates"])
                                                        {
                                                            powerStates.Add(r.Value<string>());
                                                        }

                                                    }
                                                    else if (((JProperty)row1).Name == "SupportedPowerChangeCapabilities")
                                                    {
                                                        foreach (JToken r in (JArray)item["SupportedPowerChangeCapabilities"])
                                                        {
                                                            powerStates.Add(r.Value<string>());
                                                        }

                                                    }
                                                    else
                                                    {
                                                        foreach (JToken r in (JArray)item["SupportedPowerStates"])
                                                        {
                                                            powerStates.Add(r.Value<string>());
                                                        }

                                                    }

                                                    // Joins the collected elements into the class member
                                                    // securityProfileValue, e.g. [2, 3] gives "2,3"; the
                                                    // row then stores that string under the array's
                                                    // property name.
                                                    securityProfileValue = String.Join(",", powerStates);

                                                    powerStates = new List<string>();

                                                    row = new tblinventory()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = j,
                                                        header = "Computer System",
                                                        key = ((JProperty)row1).Name,
                                                        value = securityProfileValue,
                                                        date_updated = currentTime,
                                                    };

                                                    lstInventory.Add(row);
                                                    break;

                                                // A scalar that is JSON null gives a null value.
                                                default:
                                                    row = new tblinventory()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = j,
                                                        header = "Computer System",
                                                        key = ((JProperty)row1).Name,
                                                        value = ((JValue)((JProperty)row1).Value).Value?.ToString(),
                                                        date_updated = currentTime,
                                                    };

                                                    lstInventory.Add(row);
                                                    break;
                                            }
                                                    break;


                                    }
                                }
                                // Moves to the instance_id of the next member, whether or not this
                                // member wrote any rows.
                                j++;
                            }
                        }
                    }
                }

                return lstInventory;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Reads jsonObj["dhcpclient"].Members and adds one "DHCP Client" row per listed scalar
        /// property of each member, with instance_id set to the member's position in Members.
        /// Values are cast to JValue, so JSON null is stored as null, and a non-scalar value throws
        /// and is rethrown as an ArgumentException with only the original message.
        /// </summary>
        private async Task<List<tblinventory>> fnDHCPClient(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int j = 0;
                if (jsonObj["dhcpclient"] != null && jsonObj["dhcpclient"].HasValues)
                {
                    JObject subObj = (JObject)jsonObj["dhcpclient"];
                    if (subObj != null)
                    {
                        // Without a Members array nothing is added, and the rows written so far by
                        // other sections are still returned.
                        JArray Members = (JArray)subObj["Members"];
                        if (Members != null)
                        {
                            foreach (JToken item in Members)
                            {
                                foreach (JToken row in item)
                                {
                                    // Any other property of the member is skipped.
                                    switch (((JProperty)row).Name)
                                    {
                                        case "ElementName":
                                        case "Name":
                                        case "NameFormat":
                                        case "ProtocolIFType":
                                        case "RequestedState":
                                        case "EnabledState":
                                        case "ClientState":
                                            tblinventory trow = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = j,
                                                header = "DHCP Client",
                                                key = ((JProperty)row).Name,
                                                value = ((JValue)((JProperty)row).Value).Value?.ToString(),
                                                date_updated = currentTime,
                                            };
                                            lstInventory.Add(trow);
                                            break;
                                    }
                                }
                                // Counts members, not rows, so instance_id matches each member's
                                // index.
                                j++;
                            }
                        }
                    }
                }

                return lstInventory;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Same walk as the DHCP client section, reading jsonObj["dnsclient"] and writing rows
        /// under "DNS Client"; its list adds Hostname and DomainName to the DHCP property names.
        /// </summary>
        private async Task<List<tblinventory>> fnDNSClient(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int j = 0;
                // A missing or empty dnsclient section, or one without Members, leaves
                // lstInventory unchanged and returns it.
                if (jsonObj["dnsclient"] != null && jsonObj["dnsclient"].HasValues)
                {
                    JObject subObj = (JObject)jsonObj["dnsclient"];
                    if (subObj != null)
                    {
                        JArray Members = (JArray)subObj["Members"];
                        if (Members != null)
                        {
                            foreach (JToken item in Members)
                            {
                                foreach (JToken row in item)
                                {
                                    switch (((JProperty)row).Name)
                                    {
                                        case "ElementName":
                                        case "Name":
                                        case "NameFormat":
                                        case "ProtocolIFType":
                                        case "RequestedState":
                                        case "EnabledState":
                                        case "ClientState":
                                        case "Hostname":
                                        case "DomainName":
                                            tblinventory trow = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = j,
                                                header = "DNS Client",
                                                key = ((JProperty)row).Name,
                                                value = ((JValue)((JProperty)row).Value).Value?.ToString(),
                                                date_updated = currentTime,
                                            };
                                            lstInventory.Add(trow);
                                            break;
                                    }

                                }
                                // A member whose properties are all unlisted still takes an
                                // instance_id, so later members keep their index.
                                j++;
                            }
                        }
                    }

                }
                return lstInventory;

            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
    }
}
