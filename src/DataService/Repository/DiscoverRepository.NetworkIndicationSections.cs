/*
 * Turns six sections of one parsed discovery JSON document (filter collection, IP configuration,
 * IP interface, indication filter, indication subscription, indicator LED) plus a KVM redirection
 * section into flat key/value inventory rows. Each method finds its section by a lowercase key,
 * walks the objects in that section's "Members" array and keeps only the properties on its own
 * allow-list. For each kept property it appends one tblinventory row, tagged with the target
 * system, the member's array position, a section header and the shared timestamp, to the shared
 * lstInventory field. Each method then returns that same list, so calling several in turn collects
 * every section's rows in call order. The methods are declared async but never await, so they run
 * to completion synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelsaNix.DataAccess.Tables;
using Newtonsoft.Json.Linq;

namespace MelsaNix.DataService.Repository
{
    /// <summary>  
    /// Discover Repository implementations  
    /// </summary>  
    public partial class DiscoverRepository : Interfaces.IDiscoverRepository
    {
        /// <summary>
        /// Reads jsonObj["filtercollection"]["Members"] and keeps only InstanceID and
        /// CollectionName from each member. A missing, null or empty section, or a missing Members
        /// entry, adds nothing and just returns the list as it stands.
        /// </summary>
        public async Task<List<tblinventory>> GetFilterCollection(JObject jsonObj, int target_id, DateTime currentTime)
        {
            // Any failure inside, such as a failed cast on an unexpected JSON shape, is rethrown
            // as an ArgumentException that carries only the original message.
            try
            {
                // Counts members, not rows, so instance_id groups every row that came from the
                // same member object.
                int index = 0;
                // HasValues is false for an empty object such as {}, so an empty section is
                // skipped. If the section holds a non-object value, the JObject cast below fails
                // instead.
                if (jsonObj["filtercollection"] != null && jsonObj["filtercollection"].HasValues)
                {
                    JObject filterCollection = (JObject)jsonObj["filtercollection"];
                    if (filterCollection != null)
                    {
                        // A missing "Members" key yields null here, and the loop is skipped. A
                        // Members value that is not an array makes the cast throw.
                        JArray members = (JArray)filterCollection["Members"];
                        if (members != null)
                        {
                            // Rows come out in member order, then in each member's own property
                            // order, not in the order of the allow-list.
                            foreach (JToken member in members)
                            {
                                // Enumerating a JObject yields its JProperty children, so each
                                // member is expected to be a JSON object for the casts below to
                                // succeed.
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // The name match is exact and case-sensitive, so "instanceId"
                                    // would not be kept.
                                    if (((JProperty)token).Name == "InstanceID" || ((JProperty)token).Name == "CollectionName")
                                    {
                                        // The value must be a JSON scalar, because an object or
                                        // array value fails the JValue cast. A JSON null gives a
                                        // null value through ?., and a boolean true is stored as
                                        // the text "True".
                                        var inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = index,
                                            header = "Filter Collection",
                                            key = ((JProperty)token).Name,
                                            value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        // Appends to the shared list rather than a local one, so
                                        // rows from earlier calls on this instance stay ahead of
                                        // these.
                                        this.lstInventory.Add(inventory);
                                    }
                                }
                                // Increments even when a member had no matching properties. For
                                // Members
                                // [{InstanceID:"a",CollectionName:"b"},{Other:1},{InstanceID:"c"}],
                                // the rows are (0,InstanceID,a), (0,CollectionName,b) and
                                // (2,InstanceID,c).
                                index++;
                            }
                        }
                    }
                }

                // Returns the whole accumulated list, not just the rows this call added.
                return this.lstInventory;
            }
            catch (Exception ex)
            {
                // Only the message survives. The original exception type, inner exception and
                // stack trace are not passed on.
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Same walk as GetFilterCollection over jsonObj["ipconfiguration"], with rows headed "IP
        /// Configuration".
        /// </summary>
        public async Task<List<tblinventory>> GetIPConfiguration(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int index = 0;
                if (jsonObj["ipconfiguration"] != null && jsonObj["ipconfiguration"].HasValues)
                {
                    JObject ipConfiguration = (JObject)jsonObj["ipconfiguration"];
                    if (ipConfiguration != null)
                    {
                        JArray members = (JArray)ipConfiguration["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // This allow-list has sixteen property names. Any other
                                    // property on a member is ignored but still counts toward
                                    // nothing, because index only advances per member.
                                    if (((JProperty)token).Name == "InstanceID" || ((JProperty)token).Name == "strName" || ((JProperty)token).Name == "Status"
                                        || ((JProperty)token).Name == "CommunicationStatus" || ((JProperty)token).Name == "EnabledState" || ((JProperty)token).Name == "OtherEnabledState"
                                        || ((JProperty)token).Name == "Caption" || ((JProperty)token).Name == "Description" || ((JProperty)token).Name == "DetailedStatus"
                                        || ((JProperty)token).Name == "ElementName" || ((JProperty)token).Name == "EnabledDefault" || ((JProperty)token).Name == "HealthState"
                                        || ((JProperty)token).Name == "OperatingStatus" || ((JProperty)token).Name == "PrimaryStatus" || ((JProperty)token).Name == "RequestedState"
                                        || ((JProperty)token).Name == "ID")
                                    {
                                        var inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = index,
                                            header = "IP Configuration",
                                            key = ((JProperty)token).Name,
                                            value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        this.lstInventory.Add(inventory);
                                    }
                                }
                                // Advancing per member keeps instance_id equal to the member's
                                // position in the Members array.
                                index++;
                            }
                        }
                    }
                }

                return this.lstInventory;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Same walk over jsonObj["ipinterface"], keeping naming, address and state properties
        /// under the header "IP Interface".
        /// </summary>
        public async Task<List<tblinventory>> GetIPInterface(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int index = 0;
                if (jsonObj["ipinterface"] != null && jsonObj["ipinterface"].HasValues)
                {
                    JObject ipInterface = (JObject)jsonObj["ipinterface"];
                    if (ipInterface != null)
                    {
                        JArray members = (JArray)ipInterface["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // These property values, including IPv4Address and SubnetMask,
                                    // must be JSON scalars. An array-valued property of either
                                    // would make the JValue cast throw, and the whole call would
                                    // fail as an ArgumentException.
                                    if (((JProperty)token).Name == "Name" || ((JProperty)token).Name == "ElementName" || ((JProperty)token).Name == "NameFormat" || ((JProperty)token).Name == "ProtocolIFType"
                                        || ((JProperty)token).Name == "IPv4Address" || ((JProperty)token).Name == "SubnetMask" || ((JProperty)token).Name == "AddressOrigin"
                                        || ((JProperty)token).Name == "EnabledState" || ((JProperty)token).Name == "RequestedState")
                                    {
                                        var inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = index,
                                            header = "IP Interface",
                                            key = ((JProperty)token).Name,
                                            value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        this.lstInventory.Add(inventory);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                // Any rows appended before a later failure stay in lstInventory, because the list
                // is shared and is not rolled back in the catch.
                return this.lstInventory;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Same walk over jsonObj["indicationfilter"], with rows headed "Indication Filter".
        /// </summary>
        public async Task<List<tblinventory>> GetIndicationFilter(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int index = 0;
                if (jsonObj["indicationfilter"] != null && jsonObj["indicationfilter"].HasValues)
                {
                    JObject indicationFilter = (JObject)jsonObj["indicationfilter"];
                    if (indicationFilter != null)
                    {
                        JArray members = (JArray)indicationFilter["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // A boolean such as IndividualSubscriptionSupported is stored
                                    // through object.ToString, so true becomes "True" and false
                                    // becomes "False".
                                    if (((JProperty)token).Name == "SystemCreationClassName" || ((JProperty)token).Name == "SystemName" || ((JProperty)token).Name == "CreationClassName" || ((JProperty)token).Name == "Name"
                                        || ((JProperty)token).Name == "Query" || ((JProperty)token).Name == "QueryLanguage" || ((JProperty)token).Name == "SourceNamespace" || ((JProperty)token).Name == "ElementName"
                                        || ((JProperty)token).Name == "IndividualSubscriptionSupported")
                                    {
                                        var inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = index,
                                            header = "Indication Filter",
                                            key = ((JProperty)token).Name,
                                            value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        this.lstInventory.Add(inventory);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                return this.lstInventory;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Same walk over jsonObj["indicationsubscription"], keeping policy, state and
        /// repeat-notification properties under the header "Indication Subscription".
        /// </summary>
        public async Task<List<tblinventory>> GetIndicationSubscription(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int index = 0;
                if (jsonObj["indicationsubscription"] != null && jsonObj["indicationsubscription"].HasValues)
                {
                    JObject indicationSubscription = (JObject)jsonObj["indicationsubscription"];
                    if (indicationSubscription != null)
                    {
                        JArray members = (JArray)indicationSubscription["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // Numeric values such as RepeatNotificationCount are stored as
                                    // text, so 3 becomes "3". Each value must still be a scalar
                                    // for the JValue cast to succeed.
                                    if (((JProperty)token).Name == "FilterName" || ((JProperty)token).Name == "Destination" || ((JProperty)token).Name == "OnFatalErrorPolicy"
                                        || ((JProperty)token).Name == "OtherOnFatalErrorPolicy" || ((JProperty)token).Name == "FailureTriggerTimeInterval" || ((JProperty)token).Name == "SubscriptionState"
                                        || ((JProperty)token).Name == "OtherSubscriptionState" || ((JProperty)token).Name == "RepeatNotificationPolicy" || ((JProperty)token).Name == "RepeatNotificationInterval"
                                        || ((JProperty)token).Name == "RepeatNotificationGap" || ((JProperty)token).Name == "RepeatNotificationCount")
                                    {
                                        var inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = index,
                                            header = "Indication Subscription",
                                            key = ((JProperty)token).Name,
                                            value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        this.lstInventory.Add(inventory);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                return this.lstInventory;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Same walk over jsonObj["indicatorled"], with twenty-four allowed property names under
        /// the header "Indicator LED".
        /// </summary>
        public async Task<List<tblinventory>> GetIndicatorLED(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int index = 0;
                if (jsonObj["indicatorled"] != null && jsonObj["indicatorled"].HasValues)
                {
                    JObject indicatorLed = (JObject)jsonObj["indicatorled"];
                    if (indicatorLed != null)
                    {
                        JArray members = (JArray)indicatorLed["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // A property whose JSON value is an array, such as a list of
                                    // states, makes the JValue cast below throw, which ends the
                                    // call with an ArgumentException.
                                    if (((JProperty)token).Name == "DefaultActivationState" || ((JProperty)token).Name == "ActivationState" || ((JProperty)token).Name == "OtherIndicatedConditionDescription"
                                        || ((JProperty)token).Name == "ControlMode" || ((JProperty)token).Name == "Color" || ((JProperty)token).Name == "OtherColorDescription"
                                        || ((JProperty)token).Name == "ControlPattern" || ((JProperty)token).Name == "Availability" || ((JProperty)token).Name == "CommunicationStatus"
                                        || ((JProperty)token).Name == "DetailedStatus" || ((JProperty)token).Name == "EnabledDefault" || ((JProperty)token).Name == "ElementName"
                                        || ((JProperty)token).Name == "EnabledState" || ((JProperty)token).Name == "ErrorDescription" || ((JProperty)token).Name == "HealthState"
                                        || ((JProperty)token).Name == "InstanceNumber" || ((JProperty)token).Name == "LocationIndicator" || ((JProperty)token).Name == "Name"
                                        || ((JProperty)token).Name == "OperatingStatus" || ((JProperty)token).Name == "PrimaryStatus" || ((JProperty)token).Name == "RequestedState"
                                        || ((JProperty)token).Name == "Status" || ((JProperty)token).Name == "StatusInfo" || ((JProperty)token).Name == "TransitioningToState")
                                    {
                                        var inventory = new tblinventory
                                        {
                                            system_id = target_id,
                                            instance_id = index,
                                            header = "Indicator LED",
                                            key = ((JProperty)token).Name,
                                            value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };

                                        this.lstInventory.Add(inventory);
                                    }
                                }
                                index++;
                            }
                        }
                    }
                }

                return this.lstInventory;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Like the other walkers over jsonObj["kvmredirection"], except that
        /// RedirectionServiceType may also be an array. In that case its elements are joined into
        /// one comma-separated row instead of throwing.
        /// </summary>
        public async Task<List<tblinventory>> GetKVMRedirection(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                // Scratch list reused for every member. It is cleared before each array is read.
                List<string> redirectionServiceTypes = new List<string>();
                int index = 0;
                if (jsonObj["kvmredirection"] != null && jsonObj["kvmredirection"].HasValues)
                {
                    JObject kvmRedirection = (JObject)jsonObj["kvmredirection"];
                    if (kvmRedirection != null)
                    {
                        JArray members = (JArray)kvmRedirection["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JToken token in member)
                                {
                                    var propertyName = ((JProperty)token).Name;
                                    // Every allowed property ends up as exactly one row. Only
                                    // RedirectionServiceType takes a different path, below, for
                                    // its value.
                                    if (((JProperty)token).Name == "RedirectionServiceType" ||
                                       ((JProperty)token).Name == "Name" ||
                                       ((JProperty)token).Name == "CreationClassName" ||
                                       ((JProperty)token).Name == "ElementName" ||
                                       ((JProperty)token).Name == "EnabledState" ||
                                       ((JProperty)token).Name == "MaxCurrentEnabledSAPs" ||
                                       ((JProperty)token).Name == "SharingMode" ||
                                       ((JProperty)token).Name == "KVMProtocol")
                                    {


                                        // Only RedirectionServiceType is checked for an array
                                        // value. An array under any other allowed name still
                                        // reaches the JValue cast and throws.
                                        if (((JProperty)token).Name == "RedirectionServiceType")
                                        {
                                            // A scalar RedirectionServiceType takes the else
                                            // branch and is stored like any other property.
                                            if (((JProperty)token).Value.Type == JTokenType.Array)
                                            {
                                                // Clearing here keeps one member's service types
                                                // from carrying into the next member's joined value.
                                                redirectionServiceTypes.Clear();
                                                // Re-reads the same array through the member by
                                                // name. Each element is cast to JValue, so a nested
                                                // object or array element throws.
                                                foreach (JValue item in ((JArray)member["RedirectionServiceType"]))
                                                {
                                                    redirectionServiceTypes.Add(item.Value<string>());
                                                }

                                                // The result is kept in the kvmredirectionValue
                                                // field, which is overwritten by each array-valued
                                                // member and keeps the last one after the call. For
                                                // example, elements "x" and "y" give "x,y", and a
                                                // null element adds an empty slot, as in "x,,y".
                                                this.kvmredirectionValue = string.Join(",", redirectionServiceTypes);
                                                // The joined string becomes this row's value, with
                                                // instance_id tying it to the same member as that
                                                // member's other rows.
                                                var arrayInventory = new tblinventory
                                                {
                                                    system_id = target_id,
                                                    instance_id = index,
                                                    header = "KVM Redirection",
                                                    key = ((JProperty)token).Name,
                                                    value = kvmredirectionValue,
                                                    date_updated = currentTime
                                                };

                                                this.lstInventory.Add(arrayInventory);
                                            }
                                            else
                                            {
                                                // Scalar path, identical to the other allowed keys,
                                                // used when RedirectionServiceType is not an array.
                                                var valueInventory = new tblinventory
                                                {
                                                    system_id = target_id,
                                                    instance_id = index,
                                                    header = "KVM Redirection",
                                                    key = ((JProperty)token).Name,
                                                    value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                                    date_updated = currentTime
                                                };

                                                this.lstInventory.Add(valueInventory);
                                            }
                                        }
                                        else
                                        {
                                            // The remaining allowed keys, such as Name,
                                            // EnabledState and KVMProtocol, must be scalars. An
                                            // object or array value here fails the JValue cast.
                                            var inventory = new tblinventory
                                            {
                                                system_id = target_id,
                                                instance_id = index,
                                                header = "KVM Redirection",
                                                key = ((JProperty)token).Name,
                                                value = ((JValue)((JProperty)token).Value).Value?.ToString(),
                                                date_updated = currentTime
                                            };

                                            this.lstInventory.Add(inventory);
                                        }
                                    }
                                }
                                // Advancing per member keeps instance_id matching the member's
                                // position in Members, just as in the other section readers.
                                index++;
                            }
                        }
                    }
                }

                // As in every method here, this returns the shared list holding rows from all
                // earlier calls on this instance too.
                return this.lstInventory;
            }
            catch (Exception ex)
            {
                // A cast failure in the array handling above surfaces here as an ArgumentException
                // with only the message kept.
                throw new ArgumentException(ex.Message);
            }
        }

    }
}
