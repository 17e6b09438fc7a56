/*
 * Lists the alert filter collections a remote agent offers, and subscribes or unsubscribes an
 * event sink at the caller's address to them. GetFiltercollection checks the user, makes two
 * authenticated GET requests to the agent (filters, then current subscriptions) and passes both
 * JSON bodies to filtercollectionfromDB. That method parses the two Members arrays and keeps only
 * the subscriptions whose Destination is the caller's event sink URL; the result is then pushed to
 * a SignalR group. SubscribeFiltercollection and UnsubscribeFiltercollection post one request per
 * collection. Every method reassigns the shared httprequest field before each request it sends.
 */
using System.Threading.Tasks;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Sockets;
using MelsaNix.Source_Files;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using System.Data;

namespace MelsaNix.DataService.Repository
{
    public class AlertRepository : IAlertRepository
    {
        private readonly IDBSelector _context;
        /// <summary>
        /// Holds the request being built; each method assigns a fresh request before every send,
        /// because a request object can be sent only once.
        /// </summary>
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
   
        /// <summary>
        /// Used only by GetFiltercollection to push the Alertfilter to the clients of one SignalR
        /// group.
        /// </summary>
        private IHubContext<NotifyHub, INotifyHub> _hubContext;
        private readonly ILogger<AlertRepository> _logger;

        public AlertRepository(IDBSelector _context, ILogger<AlertRepository> logger, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository,
            IHubContext<NotifyHub, INotifyHub> hubContext)
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            this._context = _context;
            _hubContext = hubContext;
            _logger = logger;
        }

        /// <summary>
        /// Returns the parsed filters and subscriptions for target_id and also sends them to
        /// group_name. Access is granted only when the session is valid, target_id is above zero,
        /// and either ISVALIDUSER is "YES" or the group id is positive. Almost every failure is
        /// caught by the outer catch, which logs it and notifies the group instead of throwing. The
        /// outer catch always sends an empty Alertfilter, because the only assignment of a filled
        /// result comes just before the notify, and a failing notify has its own catch.
        /// </summary>
        public async Task<Alertfilter> GetFiltercollection(string systemName, int target_id, IPAddress ipaddress, string username, string session_id, string? group_name, string connection_id)
        {
            // Taken before any IPv6 mapping; used for the agent credential lookup and as the log
            // prefix.
            string callerAddress = ipaddress.ToString();

            Alertfilter alertfilter = new Alertfilter();
            try
            {
                // A null result means the session is not valid, which leads to the InvalidToken
                // exception further down.
                ValidCredential validCredential = await authenticateRepository.Validateuserallsession(username);
                if (validCredential != null)
                {
                    // Looked up before target_id is checked, so it also runs for a target id of
                    // zero or below.
                    int groupid = await authenticateRepository.GetSystemGroupId(username, target_id, session_id);
   
                    if (target_id > 0)
                    {
                        (string? authuser, string? authpass, string? response, string? response2) = ("", "", "", "");
                        // A valid user flag or any positive group id is enough; otherwise the
                        // empty result is returned at the else branch without notifying the group.
                        if (validCredential.ISVALIDUSER == "YES" || groupid > 0)
                        {
                            httprequest = (HttpWebRequest)WebRequest.Create(Global.AgentUrl + "/CollectionFilters");
                            httprequest.Method = "GET";
                            (authuser, authpass) = utilitiesRepository.Login_Credentials_For_Agent(callerAddress, username);
                            if (authuser != "" && authpass != "")
                            {
                                httprequest.Credentials = new NetworkCredential(authuser, authpass);
                                // This call is not inside its own try, so a failed filter request
                                // reaches the outer catch and the subscription request is never
                                // made.
                                using (var mywebresp = (HttpWebResponse)httprequest.GetResponse())
                                {
                                    var stream = mywebresp.GetResponseStream();
                                    StreamReader reader = null;
                                    string responseString = "";
                                    try
                                    {
                                        reader = new StreamReader(stream);
                                        responseString = reader.ReadToEnd();
                                        Logging.AppendLog(callerAddress + "- Response From WMI - " + responseString, connection_id);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.AppendLog(callerAddress + "- Error - " + ex.Message, connection_id);
                                        // Marks the target's connection state as 0 before
                                        // reporting the read failure as UnabletoConnect.
                                        utilitiesRepository.updateConnectionState(target_id, 0);
                                        mywebresp.Close();
                                        reader.Close();
                                        throw new ArgumentException(Constants.UnabletoConnect);
                                    }

                                    response = responseString;
                                }
                
                                // Made only after the filter request has succeeded, so response
                                // always holds the filter body when filtercollectionfromDB runs.
                                httprequest = (HttpWebRequest)WebRequest.Create(Global.AgentUrl + "/CollectionSubscriptions");

                                httprequest.Method = "GET";
                                (authuser, authpass) = utilitiesRepository.Login_Credentials_For_Agent(callerAddress, username);
                                if (authuser != "" && authpass != "")
                                {
                                    httprequest.Credentials = new NetworkCredential(authuser, authpass);
                                    // Any failure while fetching subscriptions is caught here and
                                    // logged; response2 is then an empty reply (no subscriptions),
                                    // so the filter list is still processed below.
                                    try
                                    {
                                        using (var mywebresp = (HttpWebResponse)httprequest.GetResponse())
                                        {
                                            var stream = mywebresp.GetResponseStream();
                                            StreamReader reader = null;
                                            string responseString = "";
                                            try
                                            {
                                                reader = new StreamReader(stream);
                                                responseString = reader.ReadToEnd();
                                                Logging.AppendLog(callerAddress + "- Response From WMI - " + responseString, connection_id);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logging.AppendLog(callerAddress + "- Error - " + ex.Message, connection_id);
                                                utilitiesRepository.updateConnectionState(target_id, 0);
                                                mywebresp.Close();
                                                reader.Close();
                                                throw new ArgumentException(Constants.UnabletoConnect);
                                            }

                                            response2 = responseString;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.AppendLog(callerAddress + "- Error - " + ex.Message, connection_id);
                                        // "{}" parses as an object with no Members, so
                                        // filtercollectionfromDB takes its empty-subscription
                                        // branch.
                                        response2 = "{}";
                                    }
            
                                    // The unmapped ipaddress is passed here;
                                    // filtercollectionfromDB does its own IPv6-to-IPv4 mapping.
                                    alertfilter = await filtercollectionfromDB(systemName, target_id, response, response2, username, ipaddress);
                                    try
                                    {
                                        // The returned Task is discarded, so this catch sees only
                                        // exceptions thrown before the send runs asynchronously,
                                        // not a send that fails later.
                                        _ = _hubContext.Clients.Group(group_name).NotifyExistingAlerts(connection_id, alertfilter);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.AppendLog(callerAddress + "- Signalr Filter Collection Error - " + ex, connection_id);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unauthorized callers get an empty result, and no group notification
                            // is sent on this path.
                            return alertfilter;
                        }
                    }
                    else
                        throw new ArgumentException(Constants.InvalidHostId);
                }
                else
                    throw new ArgumentException(Constants.InvalidToken);
            }
            catch (Exception ex)
            {
                // Only the message is logged. The notification below is sent again with the empty
                // result, so clients get a reply even when validation or the agent request fails.
                Logging.AppendLog(ex.Message, connection_id);
                _ = _hubContext.Clients.Group(group_name).NotifyExistingAlerts(connection_id, alertfilter);
            }
            return alertfilter;
        }

        /// <summary>
        /// Builds the Alertfilter only from the two JSON strings passed in, with no await, so the
        /// returned task is already completed. Filters come from json_response and subscriptions
        /// from json_response2. Any error is rethrown as an ArgumentException that carries only the
        /// original message.
        /// </summary>
        public async Task<Alertfilter> filtercollectionfromDB(string system_name, int system_id, string json_response, string json_response2, string user_id, IPAddress? ipaddress)
        {
            Alertfilter alertfilter = new Alertfilter();

            string callerAddress = string.Empty;
            List<Filtercollection> Filtercollections = new List<Filtercollection>();
            List<Subsribedcollection> subsribedcollections = new List<Subsribedcollection>();
            if (ipaddress != null)
            {
                if (ipaddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // An IPv6 caller is taken by the IPv4 address it maps, else resolved through
                    // DNS to its first IPv4 address. First throws when the host has no IPv4 entry,
                    // and the outer catch turns that into an ArgumentException. Subscribing and
                    // unsubscribing name the caller the same way.
                    ipaddress = ipaddress.IsIPv4MappedToIPv6 ? ipaddress.MapToIPv4() : Dns.GetHostEntry(ipaddress).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
                }
                callerAddress = ipaddress.ToString();
            }
            try
            {
                string CollectionName = string.Empty;
                string InstanceID = string.Empty;
                JArray jsonArray = new JArray();
                // Throws if the body is not a JSON object, for example an empty string or a
                // top-level array; the outer catch turns that into an ArgumentException.
                JObject job = JObject.Parse(json_response);

                try
                {
                    // A host error in the filter body stops parsing, and its message reaches the
                    // caller prefixed with "Error: ".
                    Global.CheckHostError(job, system_name);
                }
                catch (Exception ex)
                {
                    throw new Exception("Error: " + ex.Message);
                }

                // A missing Members key casts to null and leaves filtercollections unassigned; a
                // Members value that is not an array throws an InvalidCastException instead.
                jsonArray = (JArray)job["Members"]!;
                Filtercollections = new List<Filtercollection>();
                if (jsonArray != null)
                {
                    foreach (JToken token in jsonArray)
                    {
                        // Each member must carry CollectionName, InstanceID and InstanceNumber; a
                        // missing key throws on the null-forgiving access and aborts the whole
                        // parse.
                        Filtercollections.Add(new Filtercollection(token["CollectionName"]!.Value<string>()!, token["InstanceID"]!.Value<string>()!, token["InstanceNumber"]!.Value<int>()));
                    }
                    alertfilter.filtercollections = Filtercollections;
                }
                job = JObject.Parse(json_response2);

                try
                {
                    // Unlike the filter body, a host error in the subscription body is ignored, so
                    // parsing continues with whatever Members the body holds.
                    Global.CheckHostError(job, system_name);
                }
                catch (Exception ex)
                {
                }

                // A reply with no Members, such as the "{}" fallback, takes the else branch below:
                // an empty subscription list and a "No Alert found" log entry.
                jsonArray = (JArray)job["Members"]!;
                subsribedcollections = new List<Subsribedcollection>();
                if (jsonArray != null)
                {
                    // Built in the same form as the Destination that the subscribe and unsubscribe
                    // requests send, so a subscription made from this caller matches here.
                    var findDestination = "http://" + ipaddress?.ToString() + ":8080/eventsink";
                    foreach (JToken token in jsonArray)
                    {
                        // Exact, case-sensitive string match; an entry with another host or port
                        // is dropped, and an entry with no Destination key throws.
                        if (token["Destination"]!.Value<string>()! == findDestination)
                        {
                            subsribedcollections.Add(new Subsribedcollection(token["FilterName"]!.Value<string>()!, token["Name"]!.Value<string>()!, token["InstanceNumber"]!.Value<int>()));
                        }
                    };
                    alertfilter.subsribedcollections = subsribedcollections;
                }
                else
                {
                    alertfilter.subsribedcollections = subsribedcollections;
                    _logger.LogInformation("No Alert found on : {system_name}", system_name);
                }
                _logger.LogInformation("Getting filter collection completed on : {system_name}", system_name);
            }
            catch (Exception ex)
            {
                // Wrapping keeps only the message, so the original exception type and stack trace
                // are not passed on.
                throw new ArgumentException(ex.Message);
            }

            return alertfilter;
        }


        /// <summary>
        /// Makes the agent's subscriptions for this caller match filtercollection, the wanted set,
        /// given filtercollection2, the set currently subscribed. Each wanted collection is
        /// subscribed, even one already subscribed, and each current one whose InstanceNumber is
        /// not wanted is unsubscribed. Example: wanted {1,3} and current {1,2} give subscribe 1,
        /// subscribe 3, then unsubscribe 2. Every completed request adds a "Success" entry. The
        /// first failure throws an ArgumentException, so the entries already collected are not
        /// returned.
        /// </summary>
        public async Task<List<CommandError>> SubscribeFiltercollection(string systemName, int target_Id, List<Filtercollection> filtercollection, List<Filtercollection> filtercollection2,IPAddress ipaddress, string username, string session_id, string group_name, string connection_id)
        {
            // Captured before mapping, so the credential lookup and the logs use the original
            // address while the request bodies use the mapped IPv4 one.
            string callerAddress = ipaddress.ToString();
            List<CommandError> errorlist = new List<CommandError>();
            try
            {
                // The destination names the caller as the filter list looks it up (see filtercollectionfromDB).
                if (ipaddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    ipaddress = ipaddress.IsIPv4MappedToIPv6 ? ipaddress.MapToIPv4() : Dns.GetHostEntry(ipaddress).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
                }
                // Runs after the address mapping, so a DNS failure is reported before the session
                // is even checked.
                ValidCredential validCredential = await authenticateRepository.Validateuserallsession(username);

                if (validCredential != null)
                {
                    int groupid = await authenticateRepository.GetSystemGroupId(username, target_Id, session_id);

                    if (target_Id > 0)
                    {
                        string authuser = string.Empty;
                        string authpass = string.Empty;
                        // Unauthorized callers get an empty list and no request is sent.
                        if (validCredential.ISVALIDUSER == "YES" || groupid > 0)
                        {
                            foreach (Filtercollection collection in filtercollection)
                            {
                                httprequest = (HttpWebRequest)WebRequest.Create(Global.AgentUrl + "/CollectionSubscriptionSubscribe");

                                httprequest.Method = "POST";
                                (authuser, authpass) = utilitiesRepository.Login_Credentials_For_Agent(callerAddress, username);
                                // Empty agent credentials skip this collection without adding an
                                // entry, so the list can be shorter than the requested count.
                                if (authuser != "" && authpass != "")
                                {
                                    httprequest.Credentials = new NetworkCredential(authuser, authpass);
                                    var data = "{\"InstanceNumber\": " + collection.InstanceNumber + ", \"Destination\": \"http://" + ipaddress + ":8080/eventsink\"}";
                                    var bytes = Encoding.UTF8.GetBytes(data);

                                    httprequest.ContentType = "application/json";
                                    // Set to the encoded byte count before the body is written, as
                                    // HttpWebRequest requires when the length is declared up
                                    // front.
                                    httprequest.ContentLength = bytes.Length;

                                    // Writing the body sits outside the inner try, so a connection
                                    // failure here goes straight to the outer catch without
                                    // logging or changing the connection state.
                                    Stream stream = httprequest.GetRequestStream();
                                    stream.Write(bytes, 0, bytes.Length);
                                    stream.Close();

                                    try
                                    {
                                        // A non-success HTTP status makes GetResponse throw a
                                        // WebException, which is rethrown below as an
                                        // ArgumentException and ends the loop.
                                        using (var mywebresp = (HttpWebResponse)httprequest.GetResponse())
                                        {
                                            stream = mywebresp.GetResponseStream();
                                            StreamReader reader = null;
                                            string responseString = "";
                                            try
                                            {
                                                reader = new StreamReader(stream);
                                                responseString = reader.ReadToEnd();
                                                Logging.AppendLog(callerAddress + "- Response From WMI - " + responseString, connection_id);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logging.AppendLog(callerAddress + "- Error - " + ex.Message, connection_id);
                                                utilitiesRepository.updateConnectionState(target_Id, 0);
                                                mywebresp.Close();
                                                reader.Close();
                                                throw new ArgumentException(Constants.UnabletoConnect);
                                            }
                                            // Added only after the response body was read, so an
                                            // entry means the agent accepted that request.
                                            errorlist.Add(new CommandError
                                            {
                                                IPAddress = callerAddress,
                                                commandType = "Alert Subscribe",
                                                commandResult = "Success"
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ArgumentException(ex.Message);
                                    }
                                }
                            }
                            // Done after all subscribes, so a subscribe failure leaves every
                            // unwanted subscription in place.
                            foreach (var subscribed in filtercollection2)
                            {
                                // Matches by InstanceNumber only; other fields of the two lists
                                // are not compared.
                                if (!filtercollection.Any(x => x.InstanceNumber == subscribed.InstanceNumber))
                                {
                                    httprequest = (HttpWebRequest)WebRequest.Create(Global.AgentUrl + "/CollectionSubscriptionUnsubscribe");
                                    httprequest.Method = "POST";
                                    (authuser, authpass) = utilitiesRepository.Login_Credentials_For_Agent(callerAddress, username);
                                    if (authuser != "" && authpass != "")
                                    {
                                        httprequest.Credentials = new NetworkCredential(authuser, authpass);
                                        var data = "{\"InstanceNumber\": " + subscribed.InstanceNumber + ", \"Destination\": \"http://" + ipaddress + ":8080/eventsink\"}";
                                        var bytes = Encoding.UTF8.GetBytes(data);
                                        httprequest.ContentType = "application/json";
                                        httprequest.ContentLength = bytes.Length;

                                        Stream stream = httprequest.GetRequestStream();
                                        stream.Write(bytes, 0, bytes.Length);
                                        stream.Close();

                                        try
                                        {
                                            using (var mywebresp = (HttpWebResponse)httprequest.GetResponse())
                                            {
                                                stream = mywebresp.GetResponseStream();
                                                StreamReader reader = null;
                                                string responseString = "";
                                                try
                                                {
                                                    reader = new StreamReader(stream);
                                                    responseString = reader.ReadToEnd();
                                                    Logging.AppendLog(callerAddress + "- Response From WMI - " + responseString, connection_id);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Logging.AppendLog(callerAddress + "- Error - " + ex.Message, connection_id);
                                                    utilitiesRepository.updateConnectionState(target_Id, 0);
                                                    mywebresp.Close();
                                                    reader.Close();
                                                    throw new ArgumentException(Constants.UnabletoConnect);
                                                }
                                                errorlist.Add(new CommandError
                                                {
                                                    IPAddress = callerAddress,
                                                    commandType = "Alert Unsubscribe",
                                                    commandResult = "Success"
                                                });
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new ArgumentException(ex.Message);
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            return errorlist;
                        }
                        // Logged only on the authorized path, after both loops finish.
                        Logging.AppendLog(callerAddress + "- SE Filter Collection Subscribe Ended - " + DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss"), connection_id);
                    }
                    else
                        throw new ArgumentException(Constants.InvalidHostId);
                    // Reports the number of requested collections, not the number of successful
                    // requests.
                    Logging.AppendLog(callerAddress + "- " + filtercollection.Count + " Filter Collection SE Subscribe Ended - " + DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss"), connection_id);
                }
                else
                    throw new ArgumentException(Constants.InvalidToken);


            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
            return errorlist;
        }

        /// <summary>
        /// Sends one unsubscribe per listed collection for this caller's event sink and returns a
        /// "Success" entry per accepted request. It applies the same access check and the same
        /// skip-on-empty-credentials rule as SubscribeFiltercollection. The first failed request
        /// throws an ArgumentException and stops the loop.
        /// </summary>
        public async Task<List<CommandError>> UnsubscribeFiltercollection(string systemName, int target_Id, List<Filtercollection> filtercollection,IPAddress ipaddress, string username, string session_id, string group_name)
        {
            string callerAddress = ipaddress.ToString();
            // No connection id is passed in, so every log line this method writes uses an empty
            // connection id.
            string connection_id = string.Empty;
            List<CommandError> errorlist = new List<CommandError>();
            try
            {
                // The destination names the caller as the filter list looks it up (see filtercollectionfromDB).
                if (ipaddress.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // Must map the address the same way as the subscribe path, or the Destination
                    // would not match the one the subscription was made with.
                    ipaddress = ipaddress.IsIPv4MappedToIPv6 ? ipaddress.MapToIPv4() : Dns.GetHostEntry(ipaddress).AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork);
                }
                ValidCredential validCredential = await authenticateRepository.Validateuserallsession(username);

                if (validCredential != null)
                {
                    int groupid = await authenticateRepository.GetSystemGroupId(username, target_Id, session_id);

                    if (target_Id > 0)
                    {
                        string authuser = string.Empty;
                        string authpass = string.Empty;
                        if (validCredential.ISVALIDUSER == "YES" || groupid > 0)
                        {
                            foreach (Filtercollection collection in filtercollection)
                            {
                                // Each collection gets its own request, since a sent
                                // HttpWebRequest cannot be reused.
                                httprequest = (HttpWebRequest)WebRequest.Create(Global.AgentUrl + "/CollectionSubscriptionUnsubscribe");

                                httprequest.Method = "POST";
                                (authuser, authpass) = utilitiesRepository.Login_Credentials_For_Agent(callerAddress, username);
                                if (authuser != "" && authpass != "")
                                {
                                    httprequest.Credentials = new NetworkCredential(authuser, authpass);
                                    var data = "{\"InstanceNumber\": " + collection.InstanceNumber + ", \"Destination\": \"http://" + ipaddress + ":8080/eventsink\"}";
                                    var bytes = Encoding.UTF8.GetBytes(data);
                                    httprequest.ContentType = "application/json";
                                    httprequest.ContentLength = bytes.Length;

                                    Stream stream = httprequest.GetRequestStream();
                                    stream.Write(bytes, 0, bytes.Length);
                                    stream.Close();

                                    try
                                    {
                                        using (var mywebresp = (HttpWebResponse)httprequest.GetResponse())
                                        {
                                            stream = mywebresp.GetResponseStream();
                                            StreamReader reader = null;
                                            string responseString = "";
                                            try
                                            {
                                                reader = new StreamReader(stream);
                                                responseString = reader.ReadToEnd();
                                                Logging.AppendLog(callerAddress + "- Response From WMI - " + responseString, connection_id);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logging.AppendLog(callerAddress + "- Error - " + ex.Message, connection_id);
                                                // A failed read marks the target's connection state
                                                // as 0 and reports UnabletoConnect, which the catch
                                                // below wraps again.
                                                utilitiesRepository.updateConnectionState(target_Id, 0);
                                                mywebresp.Close();
                                                reader.Close();
                                                throw new ArgumentException(Constants.UnabletoConnect);
                                            }
                                            errorlist.Add(new CommandError
                                            {
                                                IPAddress = callerAddress,
                                                commandType = "Alert Unsubscribe",
                                                commandResult = "Success"
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        throw new ArgumentException(ex.Message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unauthorized callers get an empty list and no request is sent.
                            return errorlist;
                        }

                    }
                    else
                        throw new ArgumentException(Constants.InvalidHostId);
                    // Reached only after the loop finishes; the count is the number of requested
                    // collections, whether or not each one was sent.
                    Logging.AppendLog(callerAddress + "- " + filtercollection.Count + " Filter Collection SE Unsubscribe Ended - " + DateTime.Now.ToString("MM-dd-yyyy HH:mm:ss"), connection_id);
                }
                else
                    throw new ArgumentException(Constants.InvalidToken);

            }
            catch (Exception ex)
            {
                // Every failure, including invalid token and invalid host id, reaches the caller
                // as an ArgumentException carrying only the message.
                throw new ArgumentException(ex.Message);
            }
            return errorlist;
        }
    }
}
