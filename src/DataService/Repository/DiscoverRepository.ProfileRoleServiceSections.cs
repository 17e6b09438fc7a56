/*
 * Flattens six sections of a parsed JSON discovery document (registeredprofile, role, ssh, sensor,
 * software and telnet) into tblinventory key/value rows for one system. Each method finds its
 * section object and walks the objects in its Members array. For each member it keeps only the
 * properties on that method's fixed name list and emits one row per kept property, with a fixed
 * header, the member's zero-based position as instance_id, and the caller's target_id and
 * currentTime. Some keys may hold arrays, which are joined with commas into a single row; all
 * other values are written as their string form. All six methods append to and return the same
 * class-level lstInventory list, so calls on one instance see each other's rows; none awaits
 * anything, so each runs synchronously and returns an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataAccess.Tables;
using Newtonsoft.Json.Linq;


namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {

        /// <summary>
        /// Rows come out in the property order of each member object, not in the order of the name
        /// list below. AdvertiseTypes is the only key here that may be an array. Any other kept key
        /// whose value is an array or object fails the JValue cast and throws.
        /// </summary>
        async Task<List<tblinventory>> registered_profile(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                // Scratch list that collects the elements of one AdvertiseTypes array before they
                // are joined.
                List<string> Records = new List<string>();
                // Counts members, not rows. It goes up once per Members entry even when that entry
                // yields nothing, so instance_id is the member's zero-based index. It has no link
                // to the value of any InstanceID property inside the member.
                int instanceID = 0;
                // The JObject indexer is case-sensitive, so only the exact key registeredprofile
                // is found. A missing section, or one with no children (JSON null, a primitive, {}
                // or []), is skipped and lstInventory is returned unchanged.
                if (jsonObj["registeredprofile"] != null && jsonObj["registeredprofile"].HasValues)
                {
                
                    // A non-empty section that is not an object, such as an array, fails this
                    // cast; the catch then turns the failure into an ArgumentException.
                    JObject section = (JObject)jsonObj["registeredprofile"];

                    if (section != null)
                    {
                        // A missing Members property gives null and nothing is added. A Members
                        // value that is present but is not an array fails the cast and throws.
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                // Enumerating a member object yields its JProperty children. A
                                // primitive member has no children: it adds no rows but still uses
                                // up an instance number. A member that is itself an array yields
                                // bare tokens, and the JProperty cast below throws.
                                foreach (var Memberitem in member)
                                {
                                    string? membername = ((JProperty)Memberitem).Name;

                                    // Matching is exact and case-sensitive, so a property spelled
                                    // registeredname, for example, is ignored.
                                    if (membername == "InstanceID" ||
                                        membername == "Name" ||
                                        membername == "RegisteredName" ||
                                        membername == "AdvertiseTypes" ||
                                        membername == "RegisteredOrganization" ||
                                        membername == "RegisteredVersion")
                                    {
                                        if (membername == "AdvertiseTypes")
                                        {
                                            // Only an actual array goes through the join. A scalar
                                            // AdvertiseTypes, such as a single string, falls to
                                            // the else branch and is stored like any other key.
                                            if (((JProperty)Memberitem).Value.Type == JTokenType.Array)
                                            {
                                                // Reads the array again by name from the member;
                                                // this is the same token as Memberitem.Value. Every
                                                // element must be a primitive. A nested object or
                                                // array fails the JValue cast and aborts the whole
                                                // section.
                                                foreach (JToken item in ((JArray)member["AdvertiseTypes"]))
                                                {
                                                    // Each element is converted to text, so with
                                                    // ["A","B"] the joined value becomes "A,B". A
                                                    // numeric element is kept as its digits.
                                                    Records.Add(((JValue)item).Value<string>());
                                                }
                                                // The result goes into a class-level field rather
                                                // than a local, so after the call the field still
                                                // holds the last joined list.
                                                AdvertiseTypeValue = string.Join(",", Records);

                                                // Without this reset, a later member's
                                                // AdvertiseTypes array would be joined together with
                                                // the elements collected for this one.
                                                Records = new List<string>();

                                                // membername equals the property name at this point,
                                                // so the row key is always AdvertiseTypes.
                                                tblinventory _invdevice = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instanceID,
                                                    header = "Registered Profile",
                                                    key = membername,
                                                    value = AdvertiseTypeValue,
                                                    date_updated = currentTime
                                                };

                                                lstInventory.Add(_invdevice);

                                            }
                                            else
                                            {
                                                // Scalar or null AdvertiseTypes: the JValue's
                                                // underlying object is turned into text, and a JSON
                                                // null becomes a null value in the row.
                                                tblinventory _invdevice = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instanceID,
                                                    header = "Registered Profile",
                                                    key = ((JProperty)Memberitem).Name,
                                                    value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                                    date_updated = currentTime
                                                };

                                                lstInventory.Add(_invdevice);
                                            }

                                        }

                                        else
                                        {
                                            // The other listed keys take the same scalar path. For
                                            // example, {"Name":"x","RegisteredVersion":2} in the
                                            // first member gives the rows (0, Name, "x") and (0,
                                            // RegisteredVersion, "2").
                                            tblinventory _invdevice = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = instanceID,
                                                header = "Registered Profile",
                                                key = ((JProperty)Memberitem).Name,
                                                value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                                date_updated = currentTime
                                            };

                                            lstInventory.Add(_invdevice);
                                        }
                                    }

                                }
                                // Runs after every member whether or not it produced rows. With
                                // three members where only the first and third match, the rows
                                // carry instance_id 0 and 2.
                                instanceID += 1;
                            }
                        }
                    }
                }
                // Returns the shared field itself, so a caller that edits the result is editing
                // lstInventory.
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Every failure (bad cast, wrong shape) is rethrown as ArgumentException carrying
                // only the message. The original exception type and stack trace are not kept. Rows
                // added before the failure stay in lstInventory.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Keeps only CommonName and displayPrivileges, under the header "Role". This method has no
        /// array join, so an array or object under either key fails the JValue cast and throws.
        /// </summary>
        async Task<List<tblinventory>> role_service(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> Records = new List<string>();
                int instanceID = 0;
                // As in the other methods, a missing or childless role section leaves the list as
                // it is.
                if (jsonObj["role"] != null && jsonObj["role"].HasValues)
                {

                    JObject section = (JObject)jsonObj["role"];

                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                foreach (var Memberitem in member)
                                {
                                    string? membername = ((JProperty)Memberitem).Name;

                                    // The comparison is case-sensitive, so displayPrivileges must
                                    // arrive with exactly this casing to be kept.
                                    if (membername == "CommonName" || membername == "displayPrivileges")
                                    {
                                        // A JSON null value gives a row whose value is null; a
                                        // number or boolean is stored as its ToString text.
                                        tblinventory _invdevice = new tblinventory()
                                        {
                                            system_id = target_id,
                                            instance_id = instanceID,
                                            header = "Role",
                                            key = ((JProperty)Memberitem).Name,
                                            value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        lstInventory.Add(_invdevice);
                                    }

                                }
                                // This per-member counter also advances for members that produced
                                // no Role rows.
                                instanceID += 1;
                            }
                        }
                    }
                }
                // Returns the shared list, which holds rows from earlier calls as well as this
                // one's.
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Same conversion as the other methods: an ArgumentException carrying only the
                // original message.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Produces rows headed "SSH" from the objects in ssh.Members, covering status, state,
        /// protocol and SSH session settings.
        /// </summary>
        async Task<List<tblinventory>> ssh_service(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {

                List<string> Records = new List<string>();
                tblinventory _invdevice;
                int instanceID = 0;
                // A missing or childless ssh section is skipped, and the list is returned as it
                // stood.
                if (jsonObj["ssh"] != null && jsonObj["ssh"].HasValues)
                {

                    JObject section = (JObject)jsonObj["ssh"];

                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                foreach (var Memberitem in member)
                                {
                                    string? membername = ((JProperty)Memberitem).Name;

                                    // None of these keys gets array handling. If any of them
                                    // arrives as an array or object, the JValue cast throws and
                                    // the section stops part way, keeping only the rows already
                                    // added.
                                    if (membername == "ElementName" || membername == "InstanceID" ||
            membername == "Name" ||
                   membername == "SystemName" ||
                   membername == "Caption" ||
                   membername == "Description" ||
                   membername == "Generation" ||
                   membername == "Status" ||
                   membername == "HealthState" ||
                   membername == "CommunicationStatus" ||
                   membername == "DetailedStatus" ||
                   membername == "OperatingStatus" ||
                   membername == "PrimaryStatus" ||
                   membername == "EnabledState" ||
                   membername == "OtherEnabledState" ||
                   membername == "RequestedState" ||
                   membername == "EnabledDefault" ||
                   membername == "TransitioningToState" ||
                   membername == "NameFormat" ||
                   membername == "ProtocolType" ||
                   membername == "ProtocolIFType" ||
                   membername == "OtherTypeDescription" ||
                   membername == "BroadcastResetSupported" ||
                   membername == "OtherEnabledSSHVersion" ||
                  membername == "SSHVersion" ||
                   membername == "OtherSSHVersion" ||
                   membername == "IdleTimeout" ||
                   membername == "KeepAlive" ||
                  membername == "ForwardX11" ||
                  membername == "Compression")
                                    {


                                        // Booleans such as KeepAlive or Compression come out as
                                        // "True" or "False" through object.ToString, and integers
                                        // come out as their decimal digits.
                                        _invdevice = new tblinventory()
                                        {
                                            system_id = target_id,
                                            instance_id = instanceID,
                                            header = "SSH",
                                            key = ((JProperty)Memberitem).Name,
                                            value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        lstInventory.Add(_invdevice);
                                    }

                                }
                                // Advances once per member, so every row from one SSH member
                                // shares the same instance_id.
                                instanceID += 1;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // The original exception type is replaced by ArgumentException; only the message
                // text survives.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Produces rows headed "Sensor". PossibleStates may be an array and is then joined with
        /// commas; the other listed keys are written as scalars.
        /// </summary>
        async Task<List<tblinventory>> sensor_service(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> Records = new List<string>();
                int instanceID = 0;
                if (jsonObj["sensor"] != null && jsonObj["sensor"].HasValues)
                {

                    JObject section = (JObject)jsonObj["sensor"];

                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                foreach (var Memberitem in member)
                                {
                                    string? membername = ((JProperty)Memberitem).Name;
                                    // Exact, case-sensitive name matching decides which properties
                                    // become rows. Rows appear in the member's own property order.
                                    if (membername == "ElementName" || membername == "SensorType" ||
                                         membername == "HealthState" ||
                                         membername == "CurrentState" ||
                                         membername == "PossibleStates" ||
                                         membername == "RequestedState" ||
                                         membername == "EnabledState")
                                    {
                                        if (membername == "PossibleStates")
                                        {
                                            // A scalar PossibleStates skips the join and is stored
                                            // the same way as any other key.
                                            if (((JProperty)Memberitem).Value.Type == JTokenType.Array)
                                            {
                                                // Every state must be a primitive; an element that
                                                // is an object or array fails the JValue cast and
                                                // aborts the section. With ["Low","High"], the row
                                                // value is "Low,High".
                                                foreach (JToken item in ((JArray)member["PossibleStates"]))
                                                {
                                                    Records.Add(((JValue)item).Value<string>());
                                                }
                                                // A class-level field, overwritten by each
                                                // PossibleStates array it meets.
                                                possiblestatesValue = string.Join(",", Records);

                                                // Cleared so that the next member's PossibleStates
                                                // starts from an empty list instead of extending
                                                // this one.
                                                Records = new List<string>();

                                                tblinventory _invdevice = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instanceID,
                                                    header = "Sensor",
                                                    key = membername,
                                                    value = possiblestatesValue,
                                                    date_updated = currentTime
                                                };

                                                lstInventory.Add(_invdevice);

                                            }
                                            else
                                            {
                                                // A scalar or null PossibleStates is stored as its
                                                // text, or as null.
                                                tblinventory _invdevice = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instanceID,
                                                    header = "Sensor",
                                                    key = ((JProperty)Memberitem).Name,
                                                    value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                                    date_updated = currentTime
                                                };

                                                lstInventory.Add(_invdevice);
                                            }

                                        }

                                        else
                                        {
                                            tblinventory _invdevice = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = instanceID,
                                                header = "Sensor",
                                                key = ((JProperty)Memberitem).Name,
                                                value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                                date_updated = currentTime
                                            };

                                            lstInventory.Add(_invdevice);
                                        }


                                    }

                                }
                                // A member with no matching keys still moves the counter on, so
                                // instance numbers keep matching array positions.
                                instanceID += 1;
                            }
                        }
                    }
                }
                // The list returned may already have held rows from other section methods before
                // this call.
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Rows added before the failure remain in lstInventory after this rethrow.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Produces rows headed "Software". Four keys may be arrays and are each joined into one
        /// row; the rest are written as scalars.
        /// </summary>
        async Task<List<tblinventory>> software_profile(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> Records = new List<string>();
                int instanceID = 0;
                if (jsonObj["software"] != null && jsonObj["software"].HasValues)
                {

                    JObject section = (JObject)jsonObj["software"];

                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                foreach (var Memberitem in member)
                                {
                                    string? membername = ((JProperty)Memberitem).Name;
                                    if (membername == "ElementName" || membername == "InstanceID" ||
            membername == "IsEntity" ||
            membername == "VersionString" ||
            membername == "Manufacturer" ||
            membername == "MajorVersion" ||
            membername == "MinorVersion" ||
            membername == "IdentityInfoValue" ||
            membername == "IdentityInfoType" ||
            membername == "OperationalStatus" ||
            membername == "SoftwareClassifications")
                                    {
                                        // This inner test is a subset of the outer list and picks
                                        // out the keys that may be arrays. Each of them still
                                        // falls back to the scalar path when its value is not an
                                        // array.
                                        if (membername == "IdentityInfoValue" ||
                membername == "IdentityInfoType" ||
                membername == "OperationalStatus" ||
                membername == "SoftwareClassifications")
                                        {
                                            if (((JProperty)Memberitem).Value.Type == JTokenType.Array)
                                            {
                                                // All four cases collect values the same way,
                                                // reading the array by the current property name.
                                                switch (membername)
                                                {
                                                    case "IdentityInfoValue":
                                                        foreach (JToken item in ((JArray)member[membername]))
                                                        {
                                                            Records.Add(((JValue)item).Value<string>());
                                                        }
                                                        break;
                                                    case "IdentityInfoType":
                                                        foreach (JToken item in ((JArray)member[membername]))
                                                        {
                                                            Records.Add(((JValue)item).Value<string>());
                                                        }
                                                        break;
                                                    case "OperationalStatus":
                                                        foreach (JToken item in ((JArray)member[membername]))
                                                        {
                                                            Records.Add(((JValue)item).Value<string>());
                                                        }
                                                        break;
                                                    case "SoftwareClassifications":
                                                        foreach (JToken item in ((JArray)member[membername]))
                                                        {
                                                            Records.Add(((JValue)item).Value<string>());
                                                        }
                                                        break;
                                                    
                                                }

                                                // For a member with IdentityInfoType ["x","y"] and
                                                // OperationalStatus [2], two rows are added:
                                                // IdentityInfoType "x,y" and OperationalStatus "2".
                                                softwareProfileValue = string.Join(",", Records);

                                                // This reset keeps OperationalStatus from also
                                                // containing the IdentityInfoType values collected
                                                // just before it in the same member.
                                                Records = new List<string>();

                                                tblinventory _invdevice = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instanceID,
                                                    header = "Software",
                                                    key = membername,
                                                    value = softwareProfileValue,
                                                    date_updated = currentTime
                                                };

                                                lstInventory.Add(_invdevice);

                                            }
                                            else
                                            {
                                                // One of the four array-capable keys arrived as a
                                                // scalar or null, so its plain value is stored.
                                                tblinventory _invdevice = new tblinventory()
                                                {
                                                    system_id = target_id,
                                                    instance_id = instanceID,
                                                    header = "Software",
                                                    key = ((JProperty)Memberitem).Name,
                                                    value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                                    date_updated = currentTime
                                                };

                                                lstInventory.Add(_invdevice);
                                            }

                                        }

                                        else
                                        {
                                            // ElementName, InstanceID, IsEntity, VersionString,
                                            // Manufacturer, MajorVersion and MinorVersion always
                                            // take this path. A true IsEntity, for example,
                                            // becomes "True".
                                            tblinventory _invdevice = new tblinventory()
                                            {
                                                system_id = target_id,
                                                instance_id = instanceID,
                                                header = "Software",
                                                key = ((JProperty)Memberitem).Name,
                                                value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                                date_updated = currentTime
                                            };

                                            lstInventory.Add(_invdevice);
                                        }
                                    }

                                }
                                // Advances per member, so all rows from one software entry share
                                // an instance_id.
                                instanceID += 1;
                            }
                        }
                    }

                }
                // Returns the shared list, including rows added by any earlier call on it.
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Only the message is kept when the error is wrapped in ArgumentException.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Converts telnet.Members into rows headed "Telnet". Every kept property must be a
        /// primitive value or null. An array or object value throws and aborts the section.
        /// </summary>
        async Task<List<tblinventory>> telnet_service(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                List<string> Records = new List<string>();
                tblinventory _invdevice;
                int instanceID = 0;
                // The lookup uses the exact key telnet; any other casing is treated as a missing
                // section and nothing is added.
                if (jsonObj["telnet"] != null && jsonObj["telnet"].HasValues)
                {

                    JObject section = (JObject)jsonObj["telnet"];

                    if (section != null)
                    {
                        // A missing Members property adds nothing; a Members value that is not an
                        // array fails the cast and throws.
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (var member in members)
                            {
                                foreach (var Memberitem in member)
                                {
                                    string? membername = ((JProperty)Memberitem).Name;

                                    // The first names match the SSH list's shared status, state
                                    // and protocol names. Terminal-specific keys then take the
                                    // place of the SSH version and session settings, with
                                    // IdleTimeout on both lists.
                                    if (membername == "ElementName" ||
                                        membername == "InstanceID" ||
                                        membername == "Name" ||
                                        membername == "SystemName" ||
                                        membername == "Caption" ||
                                        membername == "Description" ||
                                        membername == "Generation" ||
                                        membername == "Status" ||
                                        membername == "HealthState" ||
                                        membername == "CommunicationStatus" ||
                                        membername == "DetailedStatus" ||
                                        membername == "OperatingStatus" ||
                                        membername == "PrimaryStatus" ||
                                        membername == "EnabledState" ||
                                        membername == "OtherEnabledState" ||
                                        membername == "RequestedState" ||
                                        membername == "EnabledDefault" ||
                                        membername == "TransitioningToState" ||
                                        membername == "NameFormat" ||
                                        membername == "ProtocolType" ||
                                        membername == "ProtocolIFType" ||
                                        membername == "OtherTypeDescription" ||
                                        membername == "BroadcastResetSupported" ||
                                        membername == "TerminalMode" ||
                                        membername == "OtherTerminalMode" ||
                                        membername == "OtherCharacterDisplayMode" ||
                                        membername == "IdleTimeout" ||
                                        membername == "EscapeCharacter")
                                    {


                                        // All rows built from one member share its index as
                                        // instance_id, and together they describe that one telnet
                                        // entry.
                                        _invdevice = new tblinventory()
                                        {
                                            system_id = target_id,
                                            instance_id = instanceID,
                                            header = "Telnet",
                                            key = ((JProperty)Memberitem).Name,
                                            value = ((JValue)(((JProperty)Memberitem).Value)).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        lstInventory.Add(_invdevice);
                                    }

                                }
                                // Advances even when the member yields no rows, so instance
                                // numbers stay equal to array positions.
                                instanceID += 1;
                            }
                        }
                    }
                }
                // The caller receives the shared lstInventory, not a fresh list holding only
                // telnet rows.
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Rows already appended before the failure remain in the shared list after this
                // rethrow.
                throw new ArgumentException(ex.Message);
            }
        }
    }
}
