/*
 * Flattens three sections of a JSON document (text redirection, USB redirection and user) into
 * tblinventory rows, one per kept property, each tagged with a section header, the target system
 * id, the member's position and a timestamp. Each method reads its section's Members array and
 * keeps only a fixed set of property names for that section. Rows are appended to the shared
 * lstInventory field, and each method returns that field, so calls on the same repository build up
 * one list. Any exception raised while walking the JSON is rethrown as an ArgumentException that
 * carries only the original message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Emits rows headed "Text Redirection" for members of jsonObj["textredirection"]. It
        /// returns the shared lstInventory, not a fresh list, so rows already in it come back too.
        /// </summary>
        public async Task<List<tblinventory>> GetTextRedirectionInventory(JObject jsonObj, DateTime currentTime, int target_id)
        {

            try
            {
                List<string> stringValue = new List<string>();
                tblinventory inventory;
                int instance_id = 0;
                // A missing section or an empty object such as {} is skipped here, and the method
                // then returns lstInventory unchanged. A section that is present but is not an
                // object fails the cast below and surfaces as an ArgumentException.
                if (jsonObj["textredirection"] != null && jsonObj["textredirection"].HasValues)
                {
                    JObject textRedirection = (JObject)jsonObj["textredirection"];
                    if (textRedirection != null)
                    {
                        // A missing "Members" key gives null, and casting null leaves it null, so
                        // the null check below skips the loop instead of throwing.
                        JArray Members = (JArray)textRedirection["Members"];
                        if (Members != null)
                        {
                            foreach (var member in Members)
                            {
                                // Iterating a member yields its child tokens, and each is cast to
                                // JProperty. A member that is not a JSON object therefore fails
                                // the cast and ends the whole call.
                                foreach (var property in member)
                                {
                                    string name = ((JProperty)property).Name;
                                    if (name == "ElementName" || name == "Name" || name == "EnabledState" || name == "RequestedState"
                                        || name == "ProtocolType" || name == "PortNumber" || name == "TerminationSequence" || name == "TextFlowType" || name == "ProtocolType")
                                    {
                                        // The value is the raw JValue payload turned into a
                                        // string, so 7 becomes "7" and true becomes "True". A JSON
                                        // null has no payload, so ToString throws. A nested object
                                        // or array fails the JValue cast.
                                        inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = instance_id,
                                            header = "Text Redirection",
                                            key = ((JProperty)property).Name,
                                            value = (((JValue)((JProperty)property).Value).Value).ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(inventory);
                                    }
                                }
                                // The counter advances once per member even when the member yields
                                // no rows, so instance_id always equals the member's index in
                                // Members. For example, all rows from the third member carry 2.
                                instance_id++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Callers see only the message. The original exception type and stack trace are
                // not kept.
                throw new ArgumentException(ex.Message);
            }

        }

        /// <summary>
        /// Works like the text-redirection reader, with its own name filter, applied to
        /// jsonObj["usbredirection"] under the header "USB Redirection". Its rows go into the same
        /// shared lstInventory.
        /// </summary>
        public async Task<List<tblinventory>> GetUsbRedirectionInventory(JObject jsonObj, DateTime currentTime, int target_id)
        {

            try
            {
                List<string> stringValue = new List<string>();

                tblinventory inventory;
                int instance_id = 0;
                if (jsonObj["usbredirection"] != null && jsonObj["usbredirection"].HasValues)
                {
                    JObject usbRedirection = (JObject)jsonObj["usbredirection"];
                    if (usbRedirection != null)
                    {
                        JArray Members = (JArray)usbRedirection["Members"];
                        if (Members != null)
                        {
                            foreach (var member in Members)
                            {
                                foreach (var property in member)
                                {
                                    string name = ((JProperty)property).Name;
                                    if (name == "RedirectionName" || name == "SystemCreationClassName" || name == "SystemName" || name == "CreationClassName"
                                        || name == "ElementName" || name == "EnabledState" || name == "RequestedState" || name == "ConnectionMode")
                                    {
                                        inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = instance_id,
                                            header = "USB Redirection",
                                            key = ((JProperty)property).Name,
                                            value = (((JValue)((JProperty)property).Value).Value).ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(inventory);
                                    }
                                }
                                // The counter is incremented per member, so ids restart at 0 for
                                // this section and are independent of the text-redirection ids.
                                instance_id++;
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
        /// Reads jsonObj["user"] under the header "User". Unlike the other two readers, it can also
        /// join array-valued OrganizationName and AssociatedRoles into a single comma-separated
        /// value.
        /// </summary>
        public async Task<List<tblinventory>> GetUserprofileInformation(JObject jsonObj, DateTime currentTime, int target_id)
        {
            try
            {
                List<string> stringValue = new List<string>();

                tblinventory inventory;
                int instance_id = 0;
                if (jsonObj["user"] != null && jsonObj["user"].HasValues)
                {
                    JObject userSection = (JObject)jsonObj["user"];
                    if (userSection != null)
                    {
                        JArray Members = (JArray)userSection["Members"];
                        if (Members != null)
                        {
                            foreach (var member in Members)
                            {
                                foreach (var property in member)
                                {
                                    string name = ((JProperty)property).Name;
                                    if (name == "Name" || name == "UserId" || name == "ElementName" || name == "OrganizationName"
                                        || name == "EnabledState" || name == "RequestedState" || name == "AssociatedRoles")
                                    {
                                        // These two names may hold either a list or a single
                                        // value. The branch below chooses the handling by the
                                        // token's runtime type.
                                        if (name == "OrganizationName" || name == "AssociatedRoles")
                                        {
                                            if (((JProperty)property).Value.Type == JTokenType.Array)
                                            {
                                                switch(name)
                                                {
                                                    case "OrganizationName":
                                                        // This looks the array up again by name on the
                                                        // member. That is the same token as the current
                                                        // property's value. Each element must be a JValue,
                                                        // or the foreach cast throws.
                                                        foreach (JValue token in (JArray)member["OrganizationName"])
                                                        {
                                                            stringValue.Add(token.Value<string>());
                                                        }
                                                        break;

                                                    case "AssociatedRoles":
                                                        foreach (JValue token in (JArray)member["AssociatedRoles"])
                                                        {
                                                            stringValue.Add(token.Value<string>());
                                                        }

                                                        break;
                                                }
                                                
                                                // For example, ["Admin","Operator"] becomes
                                                // "Admin,Operator", and an empty array gives an
                                                // empty string, which still produces a row. The
                                                // result is stored in the userprofileValue field
                                                // before it is copied into the row.
                                                userprofileValue = string.Join(",", stringValue);


                                                // The buffer is replaced after each join. Without
                                                // this, the roles of a later property or member
                                                // would be appended to earlier ones and repeated in
                                                // every following row.
                                                stringValue = new List<string>();
                                                 
                                                inventory = new tblinventory
                                                {
                                                    system_id = target_id,
                                                    instance_id = instance_id,
                                                    header = "User",
                                                    key = name,
                                                    value = userprofileValue,
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(inventory);
                                            }
                                            else
                                            {

                                                inventory = new tblinventory
                                                {
                                                    system_id = target_id,
                                                    instance_id = instance_id,
                                                    header = "User",
                                                    key = ((JProperty)property).Name,
                                                    value = (((JValue)((JProperty)property).Value).Value).ToString(),
                                                    date_updated = currentTime
                                                };
                                                lstInventory.Add(inventory);
                                            }
                                        }
                                        else
                                        {
                                            inventory = new tblinventory
                                            {
                                                system_id = target_id,
                                                instance_id = instance_id,
                                                header = "User",
                                                key = ((JProperty)property).Name,
                                                value = (((JValue)((JProperty)property).Value).Value).ToString(),
                                                date_updated = currentTime
                                            };
                                            lstInventory.Add(inventory);
                                        }
                                    }
                                }
                                // As in the other readers, all rows from one user member share the
                                // member's index as their instance_id.
                                instance_id++;
                            }
                        }
                    }
                }


                // Returns the shared list, which may also hold rows added by earlier calls to the
                // redirection readers.
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Wrapping keeps the contract of the other two readers: every failure reaches the
                // caller as an ArgumentException.
                throw new ArgumentException(ex.Message);
            }

        }
    }
}
