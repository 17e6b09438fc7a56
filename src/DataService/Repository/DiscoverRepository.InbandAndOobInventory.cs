/*
 * Gathers hardware, firmware, health and OS data for one server and turns it into flat
 * tblinventory rows. The exact, case-sensitive selectedradioitem value picks the path: "Inband"
 * posts JSON credentials over plain HTTP on port 8888 to a service on the host, while "Idrac" and
 * "Ilo" send Basic-authenticated HTTPS requests on port 443 to Redfish or ilorest paths of the
 * management controller. The inventory methods read the body without checking the status code,
 * parse it as a JSON object and turn each property of each object-valued top-level field into one
 * row. Several Inband methods first load every target from the DBM_SP_GET_TARGET_LIST stored
 * procedure and query the ones whose IP address or name equals systemName, using each target's
 * stored credentials. The private section readers take an already parsed object and keep only
 * whitelisted fields from one named section's Members array.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Linq;
using Npgsql;
using Serilog;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static MelsaNix.DataService.Interfaces.IDiscoverRepository;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository : IDiscoverRepository
    {
        /// <summary>
        /// Tests a credential set against one of three back ends and reports the outcome as a tuple
        /// of (target_id, message, branch name). Only the exact strings "Idrac", "Ilo" and "Inband"
        /// make a network call. The first two count as success only when the controller answers 2xx
        /// and the body deserializes to a non-null object. Inband counts as success only when the
        /// body is non-empty and deserializes to a non-null object. Any exception is logged and
        /// rethrown as an ArgumentException, so a caller sees one exception type for DNS, TLS, HTTP
        /// and JSON failures alike.
        /// </summary>
        public async Task<Tuple<int?, string,string>> UpdateDiscoverCredentials(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            // The single try wraps all three branches, so a failure in any request or
            // deserialization ends up in the one catch at the bottom.
            try
            {

                #region OOB
                // The Idrac branch posts an empty JSON object to the Dell attributes resource of
                // the embedded iDRAC manager. Its messages reuse the iLO wording, but the third
                // tuple item is "Idrac", so callers should tell the branch by that item and not by
                // the text.
                if (selectedradioitem == "Idrac")
                {
                    using HttpClient client = new HttpClient();

                    // Set up basic authentication
                    var authString = $"{credentials.username}:{credentials.password}";
                    // Basic authentication is the Base64 form of the ASCII bytes of
                    // "username:password". For example "a:b" becomes "YTpi". Characters outside
                    // ASCII are replaced by '?' before encoding, so a password that uses them is
                    // sent changed.
                    var base64Auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(authString));
                    // The header is set on this client only. The client is created per call and
                    // disposed by the using declaration when the branch returns.
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64Auth);

                    // Set up the URL and request content
                    string url = $"https://{systemName}:443/redfish/v1/Dell/Managers/iDRAC.Embedded.1/DellAttributes/iDRAC.Embedded.1";
                    // An empty anonymous type serializes to "{}", so the POST body is an empty
                    // JSON object sent as application/json in UTF-8.
                    var requestData = new { };
                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(requestData), Encoding.UTF8, "application/json");

                    // ConfigureAwait(false) lets the continuation run without the caller's
                    // synchronization context. Every later line in this method is context-free, so
                    // that is enough.
                    var response = await client.PostAsync(url, content).ConfigureAwait(false);
                    // Only this status check separates "Not Updated" from a deeper look at the
                    // body. A 401 from wrong credentials lands in the else branch below, not in
                    // the catch.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // System.Text.Json returns null only for a literal "null" body. An empty
                        // or non-JSON body throws JsonException, which the outer catch turns into
                        // an ArgumentException instead of a "Not Updated" tuple.
                        var responseData = System.Text.Json.JsonSerializer.Deserialize<GroupPowerStatesResponseclass>(responseString);

                        if (responseData != null)
                        {
                            // Success needs both a 2xx status and a non-null deserialized object.
                            // The message text is fixed, and only the third item names the branch
                            // that answered.
                            return Tuple.Create<int?, string, string>(target_id, "HP iLO Credentials Updated Successfully", "Idrac");
                        }
                        else
                        {
                            // Reached when the controller returned 2xx with a literal JSON null
                            // body.
                            return Tuple.Create<int?, string, string>(target_id, "Credentials Not Updated", "Idrac");
                        }
                    }
                    else
                    {
                        // Non-success status codes end here without reading the body, so the
                        // controller's error detail is not kept.
                        return Tuple.Create<int?, string, string>(target_id, "HP iLO Credentials Not Updated", "Idrac");
                    }
                }

                // The Ilo branch repeats the Idrac steps with the same Basic authentication and
                // empty "{}" POST, aimed at the BIOS settings resource of system 1. Results are
                // judged the same way: 2xx plus a non-null deserialized body.
                if (selectedradioitem == "Ilo")
                {
                    using HttpClient client = new HttpClient();

                    // Set up basic authentication
                    var authString = $"{credentials.username}:{credentials.password}";
                    // Encodes the same ASCII "username:password" Base64 value as in the Idrac
                    // branch. Non-ASCII characters again turn into '?'.
                    var base64Auth = Convert.ToBase64String(Encoding.ASCII.GetBytes(authString));
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64Auth);

                    // Set up the URL and request content
                    string url = $"https://{systemName}:443/redfish/v1/Systems/1/Bios/Settings/";
                    // The empty object again serializes to "{}", so nothing about the credentials
                    // is sent in the body. The only test is whether the controller accepts the
                    // Authorization header.
                    var requestData = new { };
                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(requestData), Encoding.UTF8, "application/json");

                    // The response status is checked before the body is read, as in the Idrac
                    // branch.
                    var response = await client.PostAsync(url, content).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // As above, an empty body throws here and reaches the outer catch instead
                        // of producing a "Not Updated" tuple.
                        var responseData = System.Text.Json.JsonSerializer.Deserialize<GroupPowerStatesResponseclass>(responseString);

                        if (responseData != null)
                        {
                            // The success text is the same as in the Idrac branch; the third item
                            // "Ilo" is what distinguishes it.
                            return Tuple.Create<int?, string, string>(target_id, "HP iLO Credentials Updated Successfully", "Ilo");
                        }
                        else
                        {
                            return Tuple.Create<int?, string, string>(target_id, "Credentials Not Updated", "Ilo");
                        }
                    }
                    else
                    {
                        // Any non-2xx status, including authentication failures, gives this
                        // message with "Ilo" as the branch.
                        return Tuple.Create<int?, string, string>(target_id, "HP iLO Credentials Not Updated", "Ilo");
                    }
                }
                #endregion

                #region SERVER DETAILS - REST API and CIM based service (OS based)

                // The Inband branch talks to a service on the host itself over plain HTTP on port
                // 8888 and sends the credentials in the body instead of in a header.
                if (selectedradioitem == "Inband")
                {

                    // The trailing slash is part of the path, and systemName is inserted
                    // unchanged, so it may be a host name or an IP address.
                    var url = $"http://{systemName}:8888/service/inbandInitiate/";
                    var osusername = credentials.username;
                    var ospassword = credentials.password;
                    // The anonymous object serializes to {"osusername":...,"ospassword":...},
                    // using different key names from the {"username","password"} bodies of the
                    // inventory methods. StringContent without a media type sends text/plain with
                    // UTF-8.
                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { osusername, ospassword }));

                    using var httpClient = new HttpClient();

                    // Unlike the OOB branches, the status code is never checked, so an error page
                    // body is still passed on to deserialization.
                    var response = await httpClient.PostAsync(url, content).ConfigureAwait(false);

                    var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    // Only an empty body is rejected here. Its message again reuses the iLO
                    // wording, with "Inband" as the third item.
                    if (responseString != "")
                    {
                        // Newtonsoft returns a non-null instance for any JSON object, even one
                        // without statusCode or statusValue, so any object body counts as success.
                        // A literal "null" gives null, and malformed JSON throws into the outer
                        // catch.
                        var responseStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<DellSystemResponceStatusclass>(responseString);

                        if (responseStatus != null)
                        {
                            return Tuple.Create<int?, string, string>(target_id, "OS Credentials Updated Successfully", "Inband");
                        }
                        else
                        {
                            return Tuple.Create<int?, string, string>(target_id, "Credentials Not Updated", "Inband");
                        }
                    }
                    else
                    {
                        return Tuple.Create<int?, string, string>(target_id, "HP iLO Credentials Not Updated", "Inband");
                    }

                }
                #endregion

                // Any other selection, including differently cased values such as "inband",
                // reaches this line without a network call and echoes the value back unchanged.
                return Tuple.Create<int?, string, string>(target_id, "Credentials Not Updated",selectedradioitem);

            }
            catch (Exception ex)
            {
                // Only the message is logged and carried into the new ArgumentException. The
                // original exception type and stack trace are not kept.
                Log.Error(ex.Message);
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Target type for the Inband credential response. Its two nullable string fields are never
        /// read; only whether deserialization yields an object matters.
        /// </summary>
        public class DellSystemResponceStatusclass
        {
            public string? statusCode { get; set; }
            public string? statusValue { get; set; }
        }



        #region ADMP DB System

        /// <summary>
        /// Collects processor rows. Inband posts to the fullsync processor service of every
        /// matching target and wraps failures as ArgumentException. Idrac GETs the Redfish
        /// Processors collection of system 1 with no catch, so its exceptions reach the caller
        /// unwrapped. Ilo GETs the ilorest processor path and wraps failures. Any other selection
        /// returns an empty list.
        /// </summary>
        public async Task<List<tblinventory>> getprocessorinventory(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            // The credentials argument is not used in this branch, because each target's username
            // and password come from the stored procedure.
            if (selectedradioitem == "Inband")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    // One client is shared by every target in the loop below. No timeout is set,
                    // so each request can wait up to the default HttpClient timeout of 100
                    // seconds.
                    HttpClient _client = new HttpClient();

                    #region Processor Service
                    using NpgsqlConnection conn = new(AppSettings.ConnectionString);

                    {
                        // The connection is opened synchronously before the asynchronous
                        // transaction starts, and it is disposed by the using declaration when the
                        // branch returns.
                        conn.Open();
                        // The transaction covers only the single stored procedure call and is
                        // committed right after it, before any HTTP work begins.
                        await using var transactionScope = await conn.BeginTransactionAsync().ConfigureAwait(false);
                        // The empty anonymous object passes no parameters, so the procedure is
                        // asked for all targets and filtering happens in memory below.
                        DataTable dataTable1 = await PgSqlConnectionHelper.ExecuteDataTableAsync(
                            "DBM_SP_GET_TARGET_LIST",
                            CommandType.StoredProcedure,
                            conn,
                            transactionScope,
                            new
                            {
                            }
                            ).ConfigureAwait(false);
                        // The commit only ends the read transaction; nothing is written.
                        await transactionScope.CommitAsync().ConfigureAwait(false);
                        // Each row is mapped to tblSPGetTargetList. Convert.ToInt32 throws on a
                        // DBNull instance_id, which the outer catch wraps. Convert.ToString turns
                        // DBNull text columns into empty strings.
                        List<tblSPGetTargetList> lsttargetlist = dataTable1.AsEnumerable().Select(row => new tblSPGetTargetList
                        {
                            instance_id = Convert.ToInt32(row["instance_id"]),
                            username = Convert.ToString(row["username"]),
                            password = Convert.ToString(row["password"]),
                            ip_address = Convert.ToString(row["ip_address"]),
                            name = Convert.ToString(row["name"]),
                        }).ToList();


                        // ToList never returns null, so this only skips the loop when no targets
                        // exist. An empty target list gives an empty result, not an error.
                        if (lsttargetlist != null && lsttargetlist.Count > 0)
                        {
                            // The comparison is exact and case-sensitive against either column. If
                            // two rows share that IP or name, both are queried and their rows are
                            // merged under the same target_id, each restarting instance_id at 0.
                            foreach (tblSPGetTargetList item in lsttargetlist.Where(t => t.ip_address == systemName || t.name == systemName))
                            {

                                // The per-target try makes one unreachable or malformed target not
                                // stop the others. Its catch discards the exception without
                                // logging, so a failed target simply adds no rows.
                                try
                                {

                                    // The stored credentials are used here, so the credentials
                                    // passed to the method have no effect on Inband processor
                                    // data.
                                    string username = item.username;
                                    string password = item.password;

                                    // The address always comes from the stored ip_address, even
                                    // when the match was made on the name.
                                    string? url = "http://" + item.ip_address + ":8888/service/processor/multiple/fullsync/";
                                    // The body is {"username":...,"password":...} sent as
                                    // text/plain, the shape every Inband inventory endpoint in
                                    // this file receives.
                                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });
                                    var content = new StringContent(json);
                                    var response = await _client.PostAsync(url, content);
                                    var responseString = await response.Content.ReadAsStringAsync();
                                    // An empty body adds nothing. The status code is not checked,
                                    // so a non-empty error body goes on to parsing.
                                    if (responseString != "")
                                    {
                                        // JObject.Parse throws when the body is not a JSON object,
                                        // for example a top-level array. The per-target catch then
                                        // drops this target silently.
                                        var j = JObject.Parse(responseString);
                                        // Flattening: i is the position of each top-level property
                                        // and becomes instance_id. For
                                        // {"Model":{"Name":"X","Cores":8},"Count":2} the rows are
                                        // (0, Model, Name, "X") and (0, Model, Cores, "8"); Count
                                        // at position 1 yields nothing.
                                        for (int i = 0; i < j.Count; i++)
                                        {
                                            var hkey = j.Properties().ElementAt(i);
                                            {
                                                // Children<JProperty>() yields only object members,
                                                // so top-level strings, numbers and arrays produce
                                                // no rows at all.
                                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                                {
                                                    // The top-level name goes into key and the child
                                                    // name into header. Nested objects are stored as
                                                    // their JSON text. DateTime.Now is read per row, so
                                                    // rows of one call can differ slightly in
                                                    // date_updated.
                                                    tblinventory s = new()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = i,
                                                        header = property.Name,
                                                        key = hkey.Name,
                                                        value = Convert.ToString(property.Value)!,
                                                        date_updated = DateTime.Now
                                                    };
                                                    lstInventory.Add(s);
                                                }
                                            }

                                        }
                                    }
                                }
                                catch (Exception)
                                {


                                }
                            }
                        }
                    }
                    // Holds rows from every matching target in query order. It is empty when no
                    // target matched systemName or every target failed.
                    return lstInventory;
                    #endregion
                }
                catch (Exception ex)
                {
                    // This outer catch covers connection, stored procedure and mapping failures.
                    // Per-target HTTP failures never get here.
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            #region OOB
            // The Idrac branch has no try, so network, TLS and JSON errors propagate with their
            // own types instead of as ArgumentException.
            if (selectedradioitem == "Idrac")
            {

                List<tblinventory> lstInventory = new List<tblinventory>();
                HttpClient _client = new HttpClient();

                // The same ASCII Basic-authentication header is built from the passed credentials;
                // the database is not consulted on this path.
                var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                {
                    // 1.Service Processor Detail:
                    string url = $"https://{systemName}:443/redfish/v1/Systems/1/Processors/";
                    // GETs the Redfish Processors collection of system 1 without checking the
                    // status. A 401 body is parsed and flattened like any other object.
                    var response = await _client.GetAsync(url);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                }


                // Only rows from object-valued top-level fields of the collection response are
                // returned.
                return lstInventory;
                #endregion
            }

            // The Ilo branch reads the ilorest processor path and, unlike Idrac, wraps its
            // failures as ArgumentException.
            if (selectedradioitem == "Ilo")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();


                    #region OOB
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    // 1.iLO Service
                    string url = $"https://{systemName}:443/ilorest/processor/";
                    // The status is not checked here either, so the body is parsed whatever the
                    // code.
                    var response = await _client.GetAsync(url);

                    var responseString =  await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        // A non-object body throws here and becomes an ArgumentException through
                        // the catch below.
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }


                    #endregion
                    // Returns the flattened rows of the single ilorest response.
                    return lstInventory;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            // Any selection other than the three exact values returns an empty list without a
            // request.
            return new List<tblinventory>();
        }

        /// <summary>
        /// Collects memory rows. The three branches mirror getprocessorinventory, using the memory
        /// fullsync service, the Redfish Memory collection of system 1 and the ilorest memory path.
        /// Unlike the processor method, all three branches here wrap failures as ArgumentException.
        /// </summary>
        public async Task<List<tblinventory>> GetMemoryInventory(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {

            // The credentials argument is ignored on the Inband path; each target's stored
            // credentials are posted instead.
            if (selectedradioitem == "Inband")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();
                    #region Memory

                    using NpgsqlConnection conn = new(AppSettings.ConnectionString);

                    {

                        // Opens the connection before the transaction; both are disposed when the
                        // branch leaves its scope.
                        conn.Open();
                        await using var transactionScope = await conn.BeginTransactionAsync().ConfigureAwait(false);
                        // Loads all targets with no parameters; the match on systemName is done in
                        // memory.
                        DataTable dataTable1 = await PgSqlConnectionHelper.ExecuteDataTableAsync(
                            "DBM_SP_GET_TARGET_LIST",
                            CommandType.StoredProcedure,
                            conn,
                            transactionScope,
                            new
                            {
                            }
                            ).ConfigureAwait(false);
                        await transactionScope.CommitAsync().ConfigureAwait(false);
                        List<tblSPGetTargetList> lsttargetlist = dataTable1.AsEnumerable().Select(row => new tblSPGetTargetList
                        {
                            instance_id = Convert.ToInt32(row["instance_id"]),
                            username = Convert.ToString(row["username"]),
                            password = Convert.ToString(row["password"]),
                            ip_address = Convert.ToString(row["ip_address"]),
                            name = Convert.ToString(row["name"]),
                        }).ToList();


                        if (lsttargetlist != null && lsttargetlist.Count > 0)
                        {
                            // The match is exact and case-sensitive on IP or name. Several
                            // matching targets all add rows under the same target_id.
                            foreach (tblSPGetTargetList item in lsttargetlist.Where(t => t.ip_address == systemName || t.name == systemName))
                            {

                                // A failing target is skipped silently, and the rows of the other
                                // targets are still returned.
                                try
                                {

                                    string username = item.username;
                                    string password = item.password;
                                    // The memory fullsync path on the target's stored IP address;
                                    // getphysicalmemoryinventory posts to this same path.
                                    string? url = "http://" + item.ip_address + ":8888/service/memory/multiple/fullsync/";
                                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });
                                    var content = new StringContent(json);
                                    var response = await _client.PostAsync(url, content);
                                    var responseString = await response.Content.ReadAsStringAsync();
                                    if (responseString != "")
                                    {
                                        // A non-object body throws and is swallowed by the
                                        // per-target catch.
                                        var j = JObject.Parse(responseString);
                                        // The same flattening as the processor method: instance_id
                                        // is the top-level position, key the parent name and
                                        // header the child name.
                                        for (int i = 0; i < j.Count; i++)
                                        {
                                            var hkey = j.Properties().ElementAt(i);
                                            {
                                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                                {
                                                    tblinventory s = new()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = i,
                                                        header = property.Name,
                                                        key = hkey.Name,
                                                        value = Convert.ToString(property.Value)!,
                                                        date_updated = DateTime.Now
                                                    };
                                                    lstInventory.Add(s);
                                                }
                                            }

                                        }
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }

                    return lstInventory;

                    #endregion
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }

            #region oob

            // The Idrac branch GETs the Redfish Memory collection of system 1 with the passed
            // credentials.
            if (selectedradioitem == "Idrac")

            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();


                    #region oob
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    // 1.iDrac
                    string url = $"https://{systemName}:443/redfish/v1/Systems/1/Memory/";
                    // The status code is not checked, so an error body is parsed as well.
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    #endregion
                    // Returns rows from object-valued top-level fields of the Memory collection
                    // response.
                    return lstInventory;
                    #endregion
                }

                catch (Exception ex)
                {
                    // Wraps any failure, including JSON parse errors, as ArgumentException with
                    // only the message kept.
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }

            // The Ilo branch reads the ilorest memory path with Basic authentication.
            if (selectedradioitem == "Ilo")
            {

                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();


                    #region oob
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    // getphysicalmemoryinventory reads this same path on its Ilo branch.
                    string url = $"https://{systemName}:443/ilorest/memory/";
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    #endregion
                    return lstInventory;
                }
                catch (Exception ex)

                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }

            }

            // Any other selection gives an empty list.
            return new List<tblinventory>();
        }

        /// <summary>
        /// Collects physical memory rows through the same endpoints and flattening as
        /// GetMemoryInventory: the memory fullsync service for Inband, the Redfish Memory
        /// collection for Idrac and the ilorest memory path for Ilo. One try spans the whole
        /// method, so every branch's failures are logged and wrapped as ArgumentException.
        /// </summary>
        public async Task<List<tblinventory>> getphysicalmemoryinventory(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            try
            {

                // The Inband branch again uses the stored credentials of each matching target, not
                // the argument.
                if (selectedradioitem == "Inband")
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();
                    #region Physical Memory

                    using NpgsqlConnection conn = new(AppSettings.ConnectionString);

                    {
                        // The connection is opened synchronously and the transaction is only for
                        // the one stored procedure call.
                        conn.Open();
                        await using var transactionScope = await conn.BeginTransactionAsync().ConfigureAwait(false);
                        DataTable dataTable1 = await PgSqlConnectionHelper.ExecuteDataTableAsync(
                            "DBM_SP_GET_TARGET_LIST",
                            CommandType.StoredProcedure,
                            conn,
                            transactionScope,
                            new
                            {
                            }
                            ).ConfigureAwait(false);
                        await transactionScope.CommitAsync().ConfigureAwait(false);
                        List<tblSPGetTargetList> lsttargetlist = dataTable1.AsEnumerable().Select(row => new tblSPGetTargetList
                        {
                            instance_id = Convert.ToInt32(row["instance_id"]),
                            username = Convert.ToString(row["username"]),
                            password = Convert.ToString(row["password"]),
                            ip_address = Convert.ToString(row["ip_address"]),
                            name = Convert.ToString(row["name"]),
                        }).ToList();


                        if (lsttargetlist != null && lsttargetlist.Count > 0)
                        {
                            // Exact, case-sensitive matching on IP or name; every match is queried
                            // in turn.
                            foreach (tblSPGetTargetList item in lsttargetlist.Where(t => t.ip_address == systemName || t.name == systemName))
                            {

                                // Per-target failures are dropped without logging, and the loop
                                // continues with the next target.
                                try
                                {

                                    string username = item.username;
                                    string password = item.password;
                                    // Identical to the path GetMemoryInventory posts to, so both
                                    // methods send the same request for Inband.
                                    string? url = "http://" + item.ip_address + ":8888/service/memory/multiple/fullsync/";
                                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });
                                    var content = new StringContent(json);
                                    var response = await _client.PostAsync(url, content);
                                    var responseString = await response.Content.ReadAsStringAsync();
                                    if (responseString != "")
                                    {
                                        var j = JObject.Parse(responseString);
                                        for (int i = 0; i < j.Count; i++)
                                        {
                                            var hkey = j.Properties().ElementAt(i);
                                            {
                                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                                {
                                                    tblinventory s = new()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = i,
                                                        header = property.Name,
                                                        key = hkey.Name,
                                                        value = Convert.ToString(property.Value)!,
                                                        date_updated = DateTime.Now
                                                    };
                                                    lstInventory.Add(s);
                                                }
                                            }

                                        }
                                    }
                                }
                                catch (Exception)
                                {


                                }
                            }
                        }
                    }
                    // Contains the merged rows of all matching targets, or nothing when none
                    // matched.
                    return lstInventory;

                    #endregion
                }
                #region oob
                // The Idrac branch GETs the same Redfish Memory collection as GetMemoryInventory.
                if (selectedradioitem == "Idrac")
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();
                    #region oob

                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    //PhysicalMemory

                    // 1.iDrac

                    string url = $"https://{systemName}:443/redfish/v1/Systems/1/Memory/";
                    // The response status is not checked.
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }


                    #endregion
                    return lstInventory;
                }
                #endregion

                // The Ilo branch reads the same ilorest memory path as GetMemoryInventory.
                if (selectedradioitem == "Ilo")
                {

                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();
                    #region oob

                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    //PhysicalMemory
                    // 1.iLO
                    string url = $"https://{systemName}:443/ilorest/memory/";
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }

                    #endregion
                    return lstInventory;
                }

                // Reached only for a selection that is none of the three exact values.
                return new List<tblinventory>();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                // Failures from any branch, including database errors on the Inband path, reach
                // the caller as ArgumentException.
                throw new ArgumentException(ex.Message);
            }

        }

        #endregion

        #region OOB

        /// <summary>
        /// Builds a system summary. Inband flattens the host's system service response. Idrac keeps
        /// only the MemorySummary section of the embedded system resource, then walks from the
        /// first network adapter to one of its device functions and flattens that function. Ilo
        /// flattens the ilorest system path. All rows go into one list that is returned at the end,
        /// so an unknown selection returns it empty.
        /// </summary>
        public async Task<List<tblinventory>> GetSystemDetails(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            try
            {
                // The list is shared by every branch. The Idrac branch does not return early, so
                // its memory and network rows both end up here.
                List<tblinventory> lstInventory = new List<tblinventory>();
                // Inband uses the passed credentials and systemName directly, without the target
                // lookup.
                if (selectedradioitem == "Inband")
                {
                    HttpClient _client = new HttpClient();
                    #region SERVER DETAILS - REST API and CIM based service (OS based)

                    //  SystemDetails

                    var url = "http://" + systemName + ":8888/service/server/system/";
                    var osusername = credentials.username;
                    var ospassword = credentials.password;
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username = osusername, password = ospassword });
                    var content = new StringContent(json);

                    // The body is {"username":...,"password":...}, sent to the system service on
                    // port 8888.
                    var response = await _client.PostAsync(url, content).ConfigureAwait(false);

                    // After an await, response is always set and its Content is set, so this check
                    // passes. An empty body then makes JObject.Parse throw, and the catch turns
                    // that into an ArgumentException.
                    if (response != null && response.Content != null)
                    {
                        var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var j = JObject.Parse(responseString);

                        // Standard flattening: each object-valued top-level field gives one row
                        // per child, tagged with the field's position.
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    return lstInventory;

                }
                #endregion

                #region oob
                // The Idrac branch makes up to four GETs in order. Each one depends on ids taken
                // from the one before, so their order cannot change.
                if (selectedradioitem == "Idrac")
                {

                    HttpClient _client = new HttpClient();


                    #region oob

                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    //SystemDetails
                    // 1.iDrac
                    // Network adapters = API's are not available...Manually added

                    string url = $"https://{systemName}:443/redfish/v1/Systems/System.Embedded.1";
                    // GETs the embedded system resource. Only its MemorySummary section is kept
                    // below.
                    var response = await _client.GetAsync(url);


                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);

                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                // Only the MemorySummary field is turned into rows, but
                                // instance_id is still its position among all top-level fields.
                                // For {"@odata.id":"…","MemorySummary":{"TotalGiB":64}} the single
                                // row is (1, MemorySummary, TotalGiB, "64").
                                if (hkey.Name == "MemorySummary")
                                {
                                    foreach (var property in j[hkey.Name].Children<JProperty>())
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = i,
                                            header = property.Name,
                                            key = hkey.Name,
                                            value = Convert.ToString(property.Value)!,
                                            date_updated = DateTime.Now
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                            }

                        }
                    }

                    #endregion

                    #region Get Network Interface Details
                    //NetworkAdapter = API's are not available...Manually added
                    string url1 = $"https://{systemName}:443/redfish/v1/Systems/System.Embedded.1/NetworkAdapters/";
                    // GETs the NetworkAdapters collection to find the adapter id needed for the
                    // next path.
                    var response1 = await _client.GetAsync(url1);
                    // Starts as null and stays null if the adapter response body is empty, in
                    // which case no further network requests are made.
                    string? network_resource_instance_id = null;

                    var responseString1 = await response1.Content.ReadAsStringAsync();

                    if (responseString1 != "")
                    {
                        var j = JObject.Parse(responseString1);

                        // The first member is used only when Members is a non-empty JSON array.
                        // Any other shape falls back to the host name below.
                        if (j.TryGetValue("Members", out var members) && members is JArray membersArray && membersArray.Count > 0)
                        {
                            var firstMember = membersArray.First() as JObject;
                            if (firstMember != null)
                            {
                                // A first member without an "Id" leaves the id null, and string
                                // concatenation then turns null into an empty path segment.
                                network_resource_instance_id = firstMember["Id"]?.ToString();

                            }
                            else
                            {
                                // Reached when the first array element is not an object, for
                                // example a bare string; the host name is used as the adapter id.
                                network_resource_instance_id = systemName; // Handle the case where firstMember is null
                            }
                        }
                        else
                        {
                            // With Members missing or empty, for example {"Members":[]}, the next
                            // path uses systemName as the adapter segment.
                            network_resource_instance_id = systemName; // Set it in case there are no members
                        }

                        // Builds the NetworkDeviceFunctions collection path for the chosen adapter
                        // id.
                        string? originprefix_url = "https://" + systemName + ":443/redfish/v1/Systems/System.Embedded.1/NetworkAdapters/" + network_resource_instance_id + "/NetworkDeviceFunctions";

                        var response2 = await _client.GetAsync(originprefix_url);

                        var responseString2 = await response2.Content.ReadAsStringAsync();

                        if (responseString2 != "")
                        {
                            var j1 = JObject.Parse(responseString2);

                            // Prefers the second member and falls back to the first. For Members
                            // [{"Id":"A"},{"Id":"B"}] the id is "B"; for [{"Id":"A"}] it is "A";
                            // for a missing or empty Members it is null.
                            string? network_resource_function_id = (j1["Members"]?.ElementAtOrDefault(1) ?? j1["Members"]?.FirstOrDefault())?["Id"]?.ToString();
                            // A null function id leaves the path ending in
                            // "NetworkDeviceFunctions/", so the collection itself is fetched and
                            // flattened.
                            string? originprefix_url1 = "https://" + systemName + ":443/redfish/v1/Systems/System.Embedded.1/NetworkAdapters/" + network_resource_instance_id + "/NetworkDeviceFunctions/" + network_resource_function_id;
                            // The device function response is flattened like the other responses,
                            // adding rows after the MemorySummary rows in the same list.
                            var response3 = await _client.GetAsync(originprefix_url1);

                            string responseString3 = await response3.Content.ReadAsStringAsync();


                            if (responseString3 != "")
                            {
                                var j2 = JObject.Parse(responseString3);
                                // Here i counts the top-level fields of the device function
                                // response, so its instance_ids restart at 0 and can repeat values
                                // already used by the MemorySummary rows.
                                for (int i = 0; i < j2.Count; i++)
                                {
                                    var hkey = j2.Properties().ElementAt(i);
                                    {
                                        foreach (var property in j2[hkey.Name].Children<JProperty>())
                                        {
                                            tblinventory s = new()
                                            {
                                                system_id = target_id,
                                                instance_id = i,
                                                header = property.Name,
                                                key = hkey.Name,
                                                value = Convert.ToString(property.Value)!,
                                                date_updated = DateTime.Now
                                            };
                                            lstInventory.Add(s);
                                        }
                                    }

                                }
                            }
                        }
                    }
                    #endregion
                }
                // The Ilo branch makes one GET to the ilorest system path and flattens every
                // object-valued field.
                if (selectedradioitem == "Ilo")
                {



                    #region oob

                    // 1.iLO
                    // Network adapters = API's are not available...Manually added

                    HttpClient _client = new HttpClient();

                    // Set up basic authentication
                    var base64Auth = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    // Builds the Basic authentication header from the passed credentials, as in
                    // the other OOB branches.
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64Auth);

                    string url = $"https://{systemName}:443/ilorest/system/";
                    // The status is not checked; an error body is flattened like a normal one.
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();

                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);

                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }

                    #endregion

                }
                #endregion
                // Returns rows from whichever branch ran. The list is empty for an unknown
                // selection or when every response gave no object-valued fields.
                return lstInventory;

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                // Every branch is inside this try, so all failures, including parse errors, come
                // back as ArgumentException.
                throw new ArgumentException(ex.Message);
            }

        }

        /// <summary>
        /// Collects BIOS rows. Inband posts to the host's BIOS service, Idrac GETs the Redfish Bios
        /// resource of system 1 and Ilo GETs the ilorest BIOS settings path. Each branch wraps its
        /// failures as ArgumentException, and any other selection returns an empty list.
        /// </summary>
        public async Task<List<tblinventory>> GetBiosInventory(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            if (selectedradioitem == "Inband")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();
                    // Bios

                    var url = "http://" + systemName + ":8888/service/bios/";
                    var osusername = credentials.username;
                    var ospassword = credentials.password;
                    // The anonymous object serializes to {"username":...,"password":...} from the
                    // passed credentials.
                    var json = new { username = osusername, password = ospassword };

                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(json));

                    // Posts as text/plain without checking the status code.
                    var response = await _client.PostAsync(url, content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    if (responseString != "")
                    {
                        // A non-object body throws, and the catch below wraps it.
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    // Bios
                    return lstInventory;
                }
                catch (Exception ex)
                {

                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            #region oob
            // The Idrac branch logs both the request path and the full response body at
            // Information level, so BIOS contents appear in the log.
            if (selectedradioitem == "Idrac")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();


                    #region oob
                    //BiosInventory
                    // 1.iDrac


                    string url = $"https://{systemName}:443/redfish/v1/Systems/1/Bios";
                    // The request line is logged before the authentication header is set; the
                    // credentials themselves are not logged.
                    Log.Information("Request BiosInventory:" + url);
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // The whole response body is logged before parsing, including error bodies.
                    Log.Information("Response BiosInventory:" + responseString);
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    // Bios

                    #endregion
                    return lstInventory;


                }
                catch (Exception ex)
                {

                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            // The Ilo branch logs in the same way with its own labels and reads the ilorest BIOS
            // settings path.
            if (selectedradioitem == "Ilo")
            {

                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();


                    #region oob
                    //BiosInventory
                    // 1.iLO


                    string url = $"https://{systemName}:443/ilorest/bios_setting/";
                    // Only the path is logged before the call; the response body is logged after
                    // it.
                    Log.Information("Request iLOBiosInventory:" + url);
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();

                    // The full ilorest response text is written to the Information log.
                    Log.Information("Response iLOBiosInventory:" + responseString);
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    // Bios

                    #endregion
                    return lstInventory;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }

            }
            #endregion
            // Returned only for a selection other than the three exact values.
            return new List<tblinventory>();
        }

        /// <summary>
        /// Collects processor rows by a second route. Inband posts to the single-host processor
        /// service with the passed credentials. Idrac flattens the Redfish Processors collection,
        /// then fetches it again to find the first processor and flattens its Cores resource twice.
        /// Ilo flattens the ilorest processor path. Only the Inband branch has a catch, so Idrac
        /// and Ilo errors reach the caller unwrapped.
        /// </summary>
        public async Task<List<tblinventory>> GetProcessorInventory(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            if (selectedradioitem == "Inband")
            {
                try
                {

                    HttpClient _client = new HttpClient();


                    #region System Inventory
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    // Unlike getprocessorinventory, this posts to the plain processor service of
                    // systemName itself, without the target table or the fullsync path.
                    var url = "http://" + systemName + ":8888/service/processor/";
                    var osusername = credentials.username;
                    var ospassword = credentials.password;
                    var json = new { username = osusername, password = ospassword };

                    var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(json));

                    var response = await _client.PostAsync(url, content);
                    var responseString = await response.Content.ReadAsStringAsync();
                    // An empty body yields no rows; any other body must be a JSON object or the
                    // catch wraps the parse error.
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    // Memory


                    #endregion

                    return lstInventory;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }

            // The Idrac branch has no try, so network errors, parse errors and the indexing error
            // below reach the caller with their own types.
            if (selectedradioitem == "Idrac")
            {
                List<tblinventory> lstInventory = new List<tblinventory>();

                HttpClient _client = new HttpClient();

                #region oob
                var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                // 1.iDrac

                string url = $"https://{systemName}:443/redfish/v1/Systems/1/Processors/";

                // Logs the request path; the response body is logged after the call.
                Log.Information("Get Processor Inventory Request " + url);

                // First GET of the Processors collection; its object-valued fields are flattened
                // into the list.
                var response = await _client.GetAsync(url);

                var responseString = await response.Content.ReadAsStringAsync();

                Log.Information("Get Processor Inventory Response" + responseString);

                if (responseString != "")
                {
                    var j = JObject.Parse(responseString);
                    for (int i = 0; i < j.Count; i++)
                    {
                        var hkey = j.Properties().ElementAt(i);
                        {
                            foreach (var property in j[hkey.Name].Children<JProperty>())
                            {
                                tblinventory s = new()
                                {
                                    system_id = target_id,
                                    instance_id = i,
                                    header = property.Name,
                                    key = hkey.Name,
                                    value = Convert.ToString(property.Value)!,
                                    date_updated = DateTime.Now
                                };
                                lstInventory.Add(s);
                            }
                        }

                    }
                }
                #endregion

                #region Get Processor Links Detail
                //Processors


                string url1 = $"https://{systemName}:443/redfish/v1/Systems/1/Processors/";

                Log.Information("Get Processor Inventory Links Request" + url1);

                // Fetches the same Processors collection again and uses it only to take the first
                // member's id.
                var response1 = await _client.GetAsync(url1);

                var responseString1 = await response1.Content.ReadAsStringAsync();

                Log.Information("Get Processor Inventory Response Response" + responseString1);

                if (responseString1 != "")
                {
                    var j = JObject.Parse(responseString1);
                    // Indexes Members[0]. A missing Members yields null through the ?. chain, but
                    // an empty Members array makes the index throw ArgumentOutOfRangeException,
                    // which this branch does not catch.
                    string? processor_instance_id = j["Members"]?[0]?["Id"]?.ToString();
                    // With a null processor id the path contains an empty segment between
                    // "Processors/" and "/Cores/".
                    string? originprefix_url = "https://" + systemName + ":443/redfish/v1/Systems/1/Processors/" + processor_instance_id + "/Cores/";

                    Log.Information("Get Processor Inventory Links1 Request" + originprefix_url);
                    // GETs the Cores resource of the first processor and flattens it into the same
                    // list.
                    var response2 = await _client.GetAsync(originprefix_url);
                    var responseString2 = await response2.Content.ReadAsStringAsync();

                    Log.Information("Get Processor Inventory Links1 Response" + responseString2);
                    if (responseString2 != "")
                    {
                        var j1 = JObject.Parse(responseString2);
                        // The instance_ids for these rows restart at 0 and can overlap those of
                        // the collection rows added earlier.
                        for (int i = 0; i < j1.Count; i++)
                        {
                            var hkey = j1.Properties().ElementAt(i);
                            {
                                foreach (var property in j1[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }

                    // This path is the same as the one just built, so the Cores resource is
                    // fetched again.
                    string? originprefix_url1 = "https://" + systemName + ":443/redfish/v1/Systems/1/Processors/" + processor_instance_id + "/Cores/";

                    // The second Cores response is flattened as well, so each Cores row appears
                    // twice in the result when both responses match.
                    var response3 = await _client.GetAsync(originprefix_url1);
                    var responseString3 = await response3.Content.ReadAsStringAsync();

                    if (responseString3 != "")
                    {
                        var j2 = JObject.Parse(responseString3);
                        for (int i = 0; i < j2.Count; i++)
                        {
                            var hkey = j2.Properties().ElementAt(i);
                            {
                                foreach (var property in j2[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }


                }
                #endregion

                // Returns the collection rows followed by both rounds of Cores rows.
                return lstInventory;
            }

            // The Ilo branch has no try either; it makes one GET to the ilorest processor path and
            // logs both the path and the response.
            if (selectedradioitem == "Ilo")
            {
                List<tblinventory> lstInventory = new List<tblinventory>();

                HttpClient _client = new HttpClient();

                #region oob

                var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                // 1.iLO

                string url = $"https://{systemName}:443/ilorest/processor/";

                Log.Information("Get Processor Inventory Request " + url);

                var response = await _client.GetAsync(url);

                var responseString = await response.Content.ReadAsStringAsync();

                Log.Information("Get Processor Inventory Response" + responseString);



                // An empty body gives an empty list; a non-object body throws to the caller.
                if (responseString != "")
                {
                    var j = JObject.Parse(responseString);
                    for (int i = 0; i < j.Count; i++)
                    {
                        var hkey = j.Properties().ElementAt(i);
                        {
                            foreach (var property in j[hkey.Name].Children<JProperty>())
                            {
                                tblinventory s = new()
                                {
                                    system_id = target_id,
                                    instance_id = i,
                                    header = property.Name,
                                    key = hkey.Name,
                                    value = Convert.ToString(property.Value)!,
                                    date_updated = DateTime.Now
                                };
                                lstInventory.Add(s);
                            }
                        }

                    }
                }
                #endregion

                return lstInventory;
            }


            // Any selection other than the three exact values returns an empty list.
            return new List<tblinventory>();
        }

        #endregion

        /// <summary>
        /// Collects health data. Inband posts to the server health service of each matching stored
        /// target and wraps database failures. Idrac flattens the embedded system resource. Ilo
        /// flattens the Redfish IML log entries of system 1. Both OOB branches swallow every
        /// exception and then return an empty list, so a caller cannot tell a failure from a server
        /// with no data.
        /// </summary>
        public async Task<List<tblinventory>> GetServerHealth(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            if (selectedradioitem == "Inband")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();

                    #region ServerHealth

                    using NpgsqlConnection conn = new(AppSettings.ConnectionString);
                    {
                        // Opens the database connection for the target lookup, which the Inband
                        // branch needs before any HTTP call.
                        conn.Open();
                        await using var transactionScope = await conn.BeginTransactionAsync().ConfigureAwait(false);
                        DataTable dataTable1 = await PgSqlConnectionHelper.ExecuteDataTableAsync(
                            "DBM_SP_GET_TARGET_LIST",
                            CommandType.StoredProcedure,
                            conn,
                            transactionScope,
                            new
                            {
                            }
                            ).ConfigureAwait(false);
                        await transactionScope.CommitAsync().ConfigureAwait(false);
                        List<tblSPGetTargetList> lsttargetlist = dataTable1.AsEnumerable().Select(row => new tblSPGetTargetList
                        {
                            instance_id = Convert.ToInt32(row["instance_id"]),
                            username = Convert.ToString(row["username"]),
                            password = Convert.ToString(row["password"]),
                            ip_address = Convert.ToString(row["ip_address"]),
                            name = Convert.ToString(row["name"]),
                        }).ToList();


                        if (lsttargetlist != null && lsttargetlist.Count > 0)
                        {
                            // Each target whose stored IP or name equals systemName exactly is
                            // queried with its own stored credentials.
                            foreach (tblSPGetTargetList item in lsttargetlist.Where(t => t.ip_address == systemName || t.name == systemName))
                            {
                                // A failing target is skipped silently and the others still
                                // contribute rows.
                                try
                                {
                                    string username = item.username;
                                    string password = item.password;

                                    // Server health path on the target's stored IP; the
                                    // credentials argument is not used here.
                                    string? url = "http://" + item.ip_address + ":8888/service/system/multiple/serverhealth/";
                                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });
                                    var content = new StringContent(json);
                                    var response = await _client.PostAsync(url, content);
                                    var responseString = await response.Content.ReadAsStringAsync();
                                    // The URL and full response of each target are logged after
                                    // the call, including any error bodies.
                                    Log.Information("Server Health-URL-->" + url);
                                    Log.Information("Server Health-Responce-->" + responseString);
                                    if (responseString != "")
                                    {
                                        var j = JObject.Parse(responseString);
                                        // The same position-based flattening as the other Inband
                                        // loops.
                                        for (int i = 0; i < j.Count; i++)
                                        {
                                            var hkey = j.Properties().ElementAt(i);
                                            {
                                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                                {
                                                    tblinventory s = new()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = i,
                                                        header = property.Name,
                                                        key = hkey.Name,
                                                        value = Convert.ToString(property.Value)!,
                                                        date_updated = DateTime.Now
                                                    };
                                                    lstInventory.Add(s);
                                                }
                                            }

                                        }
                                    }
                                }
                                catch (Exception)
                                {


                                }
                            }
                        }
                    }


                    return lstInventory;

                    #endregion
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }

            }

            #region oob
            // The Idrac branch reads the embedded system resource and flattens all object-valued
            // fields, with no section filter.
            if (selectedradioitem == "Idrac")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();


                    #region oob


                    //ServiceTag

                    string url = $"https://{systemName}:443/redfish/v1/Systems/System.Embedded.1";
                    // Logs the request line before the call.
                    Log.Information("Get ServerHealth Request:" + url);
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);
                    var response = await _client.GetAsync(url);

                    var responseString = await response.Content.ReadAsStringAsync();
                    // The request line is written again, followed by the response body, so both
                    // appear together in the log.
                    Log.Information("Get ServerHealth Request:" + url);
                    Log.Information("Get ServerHealth Response:" + responseString);
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {


                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }

                    #endregion

                    // A successful call returns here. Any exception skips this return, falls past
                    // the Ilo check and reaches the final empty list, so partial rows are lost.
                    return lstInventory;



                }
                catch (Exception)
                {


                }
            }

            // The Ilo branch reads the Redfish IML log entries collection of system 1 with Basic
            // authentication.
            if (selectedradioitem == "Ilo")
            {

                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();

                    HttpClient _client = new HttpClient();


                    #region oob

                    // Set up basic authentication
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                    //ServiceTag
                    string url = $"https://{systemName}:443/redfish/v1/Systems/1/LogServices/IML/Entries";
                    // The request is logged before and again after the call, together with the
                    // response body.
                    Log.Information("Get ServerHealth Request:" + url);

                    var response = await _client.GetAsync(url);


                    var responseString = await response.Content.ReadAsStringAsync();
                    Log.Information("Get ServerHealth Request:" + url);
                    Log.Information("Get ServerHealth Response:" + responseString);
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }

                    #endregion

                    // On success, returns the flattened IML collection rows.
                    return lstInventory;



                }
                catch (Exception)
                {


                }


                // Reached only after the swallowed exception, so the caller gets an empty list on
                // failure.
                return new List<tblinventory>();
            }

            #endregion
            // Returned for an unknown selection and after a swallowed Idrac failure.
            return new List<tblinventory>();
        }

        /// <summary>
        /// Collects service rows. Inband posts to the multiple service endpoint of each matching
        /// stored target. Every other selection, including "Idrac", "Ilo" and unknown values, takes
        /// the second block, which reads the Redfish IML log entries of system 1 and drops Redfish
        /// metadata rows. Only the Inband path wraps its failures.
        /// </summary>
        public async Task<List<tblinventory>> GetServiceList(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            if (selectedradioitem == "Inband")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();

                    #region ServerHealth

                    using NpgsqlConnection conn = new(AppSettings.ConnectionString);
                    {
                        // Opens the connection before loading targets; both connection and
                        // transaction are disposed with the branch scope.
                        conn.Open();
                        await using var transactionScope = await conn.BeginTransactionAsync().ConfigureAwait(false);
                        DataTable dataTable1 = await PgSqlConnectionHelper.ExecuteDataTableAsync(
                            "DBM_SP_GET_TARGET_LIST",
                            CommandType.StoredProcedure,
                            conn,
                            transactionScope,
                            new
                            {
                            }
                            ).ConfigureAwait(false);
                        await transactionScope.CommitAsync().ConfigureAwait(false);
                        List<tblSPGetTargetList> lsttargetlist = dataTable1.AsEnumerable().Select(row => new tblSPGetTargetList
                        {
                            instance_id = Convert.ToInt32(row["instance_id"]),
                            username = Convert.ToString(row["username"]),
                            password = Convert.ToString(row["password"]),
                            ip_address = Convert.ToString(row["ip_address"]),
                            name = Convert.ToString(row["name"]),
                        }).ToList();


                        if (lsttargetlist != null && lsttargetlist.Count > 0)
                        {
                            // Exact, case-sensitive matching on stored IP or name; every match is
                            // queried.
                            foreach (tblSPGetTargetList item in lsttargetlist.Where(t => t.ip_address == systemName || t.name == systemName))
                            {
                                // Per-target errors are discarded without logging.
                                try
                                {
                                    string username = item.username;
                                    string password = item.password;

                                    // Service list path on the stored IP, posted with that
                                    // target's stored credentials.
                                    string? url = "http://" + item.ip_address + ":8888/service/multiple/service/";
                                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });
                                    var content = new StringContent(json);
                                    var response = await _client.PostAsync(url, content);
                                    var responseString = await response.Content.ReadAsStringAsync();
                                    // Logs the URL and the full body of each target's response.
                                    Log.Information("Service--URL-->" + url);
                                    Log.Information("Service--Responce-->" + responseString);
                                    if (responseString != "")
                                    {
                                        var j = JObject.Parse(responseString);
                                        for (int i = 0; i < j.Count; i++)
                                        {
                                            var hkey = j.Properties().ElementAt(i);
                                            {
                                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                                {
                                                    tblinventory s = new()
                                                    {
                                                        system_id = target_id,
                                                        instance_id = i,
                                                        header = property.Name,
                                                        key = hkey.Name,
                                                        value = Convert.ToString(property.Value)!,
                                                        date_updated = DateTime.Now
                                                    };
                                                    lstInventory.Add(s);
                                                }
                                            }

                                        }
                                    }

                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                    return lstInventory;

                    #endregion
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            #region oob
            {
                // This block has no selection check, so any value other than "Inband" reaches it,
                // including unknown or differently cased ones. It has no try, so errors propagate
                // unwrapped.
                List<tblinventory> lstInventory = new List<tblinventory>();
                HttpClient _client1 = new HttpClient();

                #region oob
                var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                // Builds the Basic authentication header from the passed credentials.
                _client1.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                //ServiceTag

                string url = $"https://{systemName}:443/redfish/v1/Systems/1/LogServices/IML/Entries";

                // The status is not checked before the body is read and parsed.
                var response = await _client1.GetAsync(url);


                var responseString = await response.Content.ReadAsStringAsync();
                if (responseString != "")
                {
                    var j = JObject.Parse(responseString);
                    for (int i = 0; i < j.Count; i++)
                    {
                        var hkey = j.Properties().ElementAt(i);
                        {
                            foreach (var property in j[hkey.Name].Children<JProperty>())
                            {
                                tblinventory s = new()
                                {
                                    system_id = target_id,
                                    instance_id = i,
                                    header = property.Name,
                                    key = hkey.Name,
                                    value = Convert.ToString(property.Value)!,
                                    date_updated = DateTime.Now
                                };
                                // j always parses as an object, so the Type test always passes. A
                                // row is kept when its key is none of the listed metadata names,
                                // or when the key is "Entries" and the child value has content.
                                // Example: Description/Text is dropped, an Entries child
                                // {"Id":"1"} is kept, an Entries child {} is dropped, and
                                // Stats/Count is kept.
                                if (j.Type != JTokenType.Null && (s.key != "@odata.context" && s.key != "Entries" && s.key != "@odata.id" && s.key != "@odata.type" && s.key != "@odata.etag" && s.key != "Description" || (s.key == "Entries" && property.Value.HasValues)))
                                {
                                    lstInventory.Add(s);
                                }

                            }
                        }

                    }
                }



                #endregion

                // Returns only the rows that passed the filter above.
                return lstInventory;
            }
            #endregion
        }

        /// <summary>
        /// Collects power state data. Inband posts to the power state group service of each
        /// matching stored target, with no outer catch. Idrac flattens the embedded system resource
        /// and logs its errors at Information level. Ilo uses a synchronous HttpWebRequest against
        /// the IML log entries path. The list is created before the branches, so rows added before
        /// an Idrac failure are still returned.
        /// </summary>
        public async Task<List<tblinventory>> GetGroupPowerState(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            // Created up front and shared by every branch, unlike the other methods, where each
            // branch builds its own.
            List<tblinventory> lstInventory = new List<tblinventory>();
            // The Inband branch has no outer try, so database and mapping errors reach the caller
            // as their original exception types.
            if (selectedradioitem == "Inband")
            {
                HttpClient _client = new HttpClient();
                #region ServerHealth

                using NpgsqlConnection conn = new(AppSettings.ConnectionString);
                {
                    conn.Open();
                    await using var transactionScope = await conn.BeginTransactionAsync().ConfigureAwait(false);
                    DataTable dataTable1 = await PgSqlConnectionHelper.ExecuteDataTableAsync(
                        "DBM_SP_GET_TARGET_LIST",
                        CommandType.StoredProcedure,
                        conn,
                        transactionScope,
                        new
                        {
                        }
                        ).ConfigureAwait(false);
                    await transactionScope.CommitAsync().ConfigureAwait(false);
                    List<tblSPGetTargetList> lsttargetlist = dataTable1.AsEnumerable().Select(row => new tblSPGetTargetList
                    {
                        instance_id = Convert.ToInt32(row["instance_id"]),
                        username = Convert.ToString(row["username"]),
                        password = Convert.ToString(row["password"]),
                        ip_address = Convert.ToString(row["ip_address"]),
                        name = Convert.ToString(row["name"]),
                    }).ToList();

                    if (lsttargetlist != null && lsttargetlist.Count > 0)
                    {
                        // Each target whose stored IP or name equals systemName exactly is
                        // queried.
                        foreach (tblSPGetTargetList item in lsttargetlist.Where(t => t.ip_address == systemName || t.name == systemName))
                        {
                            // Failed targets are skipped silently.
                            try
                            {
                                string username = item.username;
                                string password = item.password;

                                // Power state group path on the stored IP, posted with that
                                // target's stored credentials.
                                string? url = "http://" + item.ip_address + ":8888/service/multiple/powerstategroup/";
                                var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });
                                var content = new StringContent(json);
                                var response = await _client.PostAsync(url, content);
                                var responseString = await response.Content.ReadAsStringAsync();
                                // The URL and the full response text are logged for each target.
                                Log.Information("Multiple/powerstategroup--URL-->" + url);
                                Log.Information("Multiple/powerstategroup--Responce-->" + responseString);
                                if (responseString != "")
                                {
                                    var j = JObject.Parse(responseString);
                                    for (int i = 0; i < j.Count; i++)
                                    {
                                        var hkey = j.Properties().ElementAt(i);
                                        {
                                            foreach (var property in j[hkey.Name].Children<JProperty>())
                                            {
                                                tblinventory s = new()
                                                {
                                                    system_id = target_id,
                                                    instance_id = i,
                                                    header = property.Name,
                                                    key = hkey.Name,
                                                    value = Convert.ToString(property.Value)!,
                                                    date_updated = DateTime.Now
                                                };
                                                lstInventory.Add(s);
                                            }
                                        }

                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
                return lstInventory;

                #endregion

            }
            #region BMC/IDRAC

            // The Idrac branch reads the embedded system resource and flattens every object-valued
            // field.
            if (selectedradioitem == "Idrac")
            {
                try
                {
                    HttpClient _client1 = new HttpClient();
                    #region oob
                    var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                    _client1.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);
                    string url = $"https://{systemName}:443/redfish/v1/Systems/System.Embedded.1";
                    Log.Information("Get Server Summary request:" + url);
                    // The status is not checked; a 401 body is flattened like a normal response.
                    var response = await _client1.GetAsync(url);
                    var responseString = await response.Content.ReadAsStringAsync();
                    Log.Information("Get Server Summary responce:" + responseString);

                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };

                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }

                    #endregion



                }
                catch (Exception ex)
                {

                    // Failures are logged at Information level and not rethrown. Rows added before
                    // the failure stay in the shared list.
                    Log.Information("Get ProcessorSummary:Error-->:" + ex.Message);
                }
                // Returns whatever was collected, possibly a partial or empty list after a logged
                // failure.
                return lstInventory;
            }
            #endregion

            // The Ilo branch uses the synchronous HttpWebRequest API with no try, so any exception
            // propagates unwrapped.
            if (selectedradioitem == "Ilo")
            {
                #region OOB


                // Targets the Redfish IML log entries collection of system 1.
                var url = "https://" + systemName + ":443/redfish/v1/Systems/1/LogServices/IML/Entries";
                Log.Information("Get Server Summary request:" + url);

                string username = credentials.username;
                string password = credentials.password;
                // Serializes the passed credentials to {"username":...,"password":...}; no
                // Authorization header is set in this branch, so the credentials travel only in
                // this body.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username, password });



                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.ContentType = "application/json";
                httpRequest.Method = "GET";
                // ContentLength is taken from the ASCII byte count, and exactly these bytes are
                // written next, so the two always match.
                var data = Encoding.ASCII.GetBytes(json);
                httpRequest.ContentLength = data.Length;
                // Writes the credential body to the request stream before the response is
                // requested.
                httpRequest.GetRequestStream().Write(data, 0, data.Length);
                HttpWebResponse httpResponse;
                string jsonResult;
                // HttpWebRequest.GetResponse throws WebException for error status codes, so here a
                // 4xx or 5xx ends the call instead of being parsed. The response is disposed once
                // its body has been read.
                using (httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    using var streamReader = new StreamReader(httpResponse.GetResponseStream());
                    jsonResult = streamReader.ReadToEnd();
                }
                Log.Information("Get Server Summary response:" + jsonResult);

                // An empty body leaves the list empty; otherwise the body must be a JSON object.
                if (jsonResult != "")
                {
                    var j = JObject.Parse(jsonResult);
                    for (int i = 0; i < j.Count; i++)
                    {
                        var hkey = j.Properties().ElementAt(i);
                        {
                            foreach (var property in j[hkey.Name].Children<JProperty>())
                            {
                                tblinventory s = new()
                                {
                                    system_id = target_id,
                                    instance_id = i,
                                    header = property.Name,
                                    key = hkey.Name,
                                    value = Convert.ToString(property.Value)!,
                                    date_updated = DateTime.Now
                                };
                                lstInventory.Add(s);
                            }
                        }

                    }
                }

            }

            // Returns the shared list: rows from the branch that ran, or an empty list for an
            // unknown selection.
            return lstInventory;
            #endregion
        }

        /// <summary>
        /// Collects the OS distribution rows for Inband from the host's operating system service
        /// and wraps failures. For Idrac it posts a screenshot action request to the iDRAC card
        /// service and flattens that action's response, with no catch. Ilo and unknown selections
        /// get an empty list.
        /// </summary>
        public async Task<List<tblinventory>> GetDistributionList(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {

            if (selectedradioitem == "Inband")
            {
                try
                {

                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();

                    #region Distribution List


                    // This path has no trailing slash, unlike most other service paths in this
                    // file.
                    var url = "http://" + systemName + ":8888/service/operatingsystem";

                    var server_osusername = credentials.username;
                    var server_ospassword = credentials.password;

                    // Serializes the passed credentials into the {"username","password"} body
                    // shape.
                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username = server_osusername, password = server_ospassword });
                    Log.Information("Create json object for request Payload");
                    var content = new StringContent(json);
                    Log.Information("Call PostAsync with URL:" + url);

                    // Posts as text/plain; the status code is not checked.
                    var response = await _client.PostAsync(url, content).ConfigureAwait(false);

                    var responseString = await response.Content.ReadAsStringAsync();
                    Log.Information("WsMan osdistributionsummary with response:" + responseString);
                    if (responseString != "")
                    {
                        // A non-object body throws here, and the catch below wraps it.
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }


                    #endregion



                    }
                    return lstInventory;

                }

                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            #region oob
            // The Idrac branch sends an action request, so calling this method asks the controller
            // to take a screenshot instead of only reading data.
            if (selectedradioitem == "Idrac")
            {

                List<tblinventory> lstInventory = new List<tblinventory>();

                HttpClient _client = new HttpClient();


                #region oob
                var base64AuthString = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{credentials.username}:{credentials.password}"));
                _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64AuthString);

                //ServiceTag

                string url = $"https://{systemName}:443/redfish/v1/Managers/iDRAC.Embedded.1/Oem/Dell/DelliDRACCardService/Actions/DelliDRACCardService.ScreenshotNow";

                // The action parameters: one screenshot, interval 1, applied as soon as possible.
                var jsonobjects = new
                {
                    ScreenshotInterval = 1,
                    ApplyTime = "ASAP",
                    ScreenshotCount = 1,
                };


                var json = Newtonsoft.Json.JsonConvert.SerializeObject(jsonobjects);

                // This body is sent as application/json in UTF-8, unlike the text/plain Inband
                // bodies.
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                // The action response status is not checked; whatever body comes back is
                // flattened.
                var response = await _client.PostAsync(url, content);



                var responseString = await response.Content.ReadAsStringAsync();
                if (responseString != "")
                {
                    // A response body that is not a JSON object throws and reaches the caller
                    // unwrapped, because this branch has no try.
                    var j = JObject.Parse(responseString);
                    for (int i = 0; i < j.Count; i++)
                    {
                        var hkey = j.Properties().ElementAt(i);
                        {
                            foreach (var property in j[hkey.Name].Children<JProperty>())
                            {
                                tblinventory s = new()
                                {
                                    system_id = target_id,
                                    instance_id = i,
                                    header = property.Name,
                                    key = hkey.Name,
                                    value = Convert.ToString(property.Value)!,
                                    date_updated = DateTime.Now
                                };
                                lstInventory.Add(s);
                            }
                        }

                    }
                }


                #endregion



                return lstInventory;

            }


            // Ilo and any other selection return an empty list without a request.
            return new List<tblinventory>();

            #endregion
        }

        /// <summary>
        /// Collects environment rows from the host's environment service on port 8888 for Inband
        /// only. Failures are wrapped as ArgumentException, and every other selection returns an
        /// empty list.
        /// </summary>
        public async Task<List<tblinventory>> GetEnvironmentInventory(int target_id, tblDashAuthentication credentials, string systemName, string selectedradioitem)
        {
            if (selectedradioitem == "Inband")
            {
                try
                {
                    List<tblinventory> lstInventory = new List<tblinventory>();
                    HttpClient _client = new HttpClient();

                    #region ENVIRONMENT DETAILS

                    // Environment service path on systemName, using the passed credentials instead
                    // of the target table.
                    var url = "http://" + systemName + ":8888/service/environment/";

                    var server_osusername = credentials.username;
                    var server_ospassword = credentials.password;

                    var json = Newtonsoft.Json.JsonConvert.SerializeObject(new { username = server_osusername, password = server_ospassword });
                    Log.Information("Create json object for request Payload");
                    var content = new StringContent(json);
                    // Only this line carries the environment path. The response log below uses the
                    // same text as GetDistributionList.
                    Log.Information("Call PostAsync with URL:" + url);

                    // Posts as text/plain without checking the status.
                    var response = await _client.PostAsync(url, content).ConfigureAwait(false);

                    var responseString = await response.Content.ReadAsStringAsync();
                    // The response log text matches the one in GetDistributionList, so the URL
                    // line above is what tells the two calls apart in the log.
                    Log.Information("WsMan osdistributionsummary with response:" + responseString);
                    if (responseString != "")
                    {
                        var j = JObject.Parse(responseString);
                        for (int i = 0; i < j.Count; i++)
                        {
                            var hkey = j.Properties().ElementAt(i);
                            {
                                foreach (var property in j[hkey.Name].Children<JProperty>())
                                {
                                    tblinventory s = new()
                                    {
                                        system_id = target_id,
                                        instance_id = i,
                                        header = property.Name,
                                        key = hkey.Name,
                                        value = Convert.ToString(property.Value)!,
                                        date_updated = DateTime.Now
                                    };
                                    lstInventory.Add(s);
                                }
                            }

                        }
                    }
                    #endregion

                    return lstInventory;


                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                    throw new ArgumentException(ex.Message);
                }
            }
            // Returned for any selection other than "Inband".
            return new List<tblinventory>();
        }

        /// <summary>
        /// Reads the "logentry" section of an already parsed object. For each element of its
        /// Members array it adds a "Log Entry" row for each whitelisted field. Unlike the public
        /// methods, instance_id counts members, not top-level fields, and every row shares the
        /// given currentTime. Rows are appended to lstInventory and that same list is returned.
        /// </summary>
        private async Task<List<tblinventory>> GetLogEntryInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                // Counts Members elements, so the fields of one element share the same
                // instance_id.
                int instance = 0;
                // A missing section or one with no content gives no rows; both checks run before
                // any cast.
                if (jsonObj["logentry"] != null && jsonObj["logentry"].HasValues)
                {
                    // The cast throws InvalidCastException if the section is not an object, and
                    // the catch below wraps it.
                    JObject section = (JObject)jsonObj["logentry"];
                    if (section != null)
                    {
                        // A missing Members gives null and skips the loop; a Members that is not
                        // an array makes the cast throw.
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                // Enumerating an object member yields its properties. An array
                                // element would make the JProperty cast throw.
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // Only these seven fields become rows; every other field of
                                    // the member is skipped.
                                    if (name == "ElementName" || name == "InstanceID" || name == "InstanceNumber" || name == "LogName" || name == "Name" || name == "RecordData" || name == "RecordID")
                                    {
                                        // The value is read through a JValue cast. A whitelisted
                                        // field holding an object or array throws here, while JSON
                                        // null gives a null value instead of text.
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Log Entry",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                // The counter advances for every member, even one with no
                                // whitelisted fields, so instance_ids keep the member's position
                                // in Members.
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Wraps any cast or parse error as ArgumentException, keeping only the message.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the "opaquemanagementdata" section the same way as GetLogEntryInventory and adds
        /// "Management Data" rows for a fixed set of storage-block fields from each Members
        /// element. instance_id is the member's position, and every row gets the given currentTime.
        /// </summary>
        private async Task<List<tblinventory>> GetOpaqueManagementDataInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int instance = 0;
                // A missing or empty section gives no rows and no error.
                if (jsonObj["opaquemanagementdata"] != null && jsonObj["opaquemanagementdata"].HasValues)
                {
                    JObject section = (JObject)jsonObj["opaquemanagementdata"];
                    if (section != null)
                    {
                        // A null Members skips the loop; any non-array value throws on the cast
                        // and is wrapped below.
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // The nine whitelisted names cover identity, size and block
                                    // fields; all other properties are ignored.
                                    if (name == "ElementName" || name == "DeviceID" || name == "MaxSize" || name == "WriteLimited" || name == "DataOrganization" || name == "Access" || name == "NumberOfBlocks" || name == "BlockSize" || name == "ConsumableBlocks")
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Management Data",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                // Advances once per member, so a member with no matching fields
                                // still uses up one instance number.
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Casting errors from unexpected shapes come back as ArgumentException with only
                // the message kept.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the "mediaredirection" section and adds "Media Redirection" rows for the identity,
        /// state and status fields in its whitelist, one instance_id per Members element. It
        /// follows the same cast and counting rules as the other section readers.
        /// </summary>
        private async Task<List<tblinventory>> GetMediaRedirectionInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int instance = 0;
                // Both conditions must hold before the section is cast; an empty object gives no
                // rows.
                if (jsonObj["mediaredirection"] != null && jsonObj["mediaredirection"].HasValues)
                {
                    JObject section = (JObject)jsonObj["mediaredirection"];
                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // InstanceID appears twice in the condition; each matching
                                    // property is still added only once, because one property is
                                    // tested once.
                                    if (name == "ElementName" || name == "InstanceID" || name == "ConnectionMode" || name == "InstanceID" || name == "Name" || name == "Caption" || name == "Description" || name == "Status" || name == "HealthState" || name == "CommunicationStatus" || name == "DetailedStatus" || name == "OperatingStatus" || name == "PrimaryStatus" || name == "EnabledState" || name == "OtherEnabledState" || name == "RequestedState" || name == "EnabledDefault" || name == "TransitioningToState")
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Media Redirection",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                // One instance number per Members element, whether or not it added
                                // rows.
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Wraps any cast failure as ArgumentException.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the "networkport" section and adds "Network Port" rows for name, id, speed, link
        /// and MAC fields from each Members element. Example: Members
        /// [{"Name":"eth0","Speed":1000,"Other":1},{"Name":"eth1"}] gives (0, Name, "eth0"), (0,
        /// Speed, "1000") and (1, Name, "eth1"); "Other" is skipped.
        /// </summary>
        private async Task<List<tblinventory>> GetNetworkPortInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int instance = 0;
                // A missing or empty networkport section gives an empty result.
                if (jsonObj["networkport"] != null && jsonObj["networkport"].HasValues)
                {
                    JObject section = (JObject)jsonObj["networkport"];
                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // Seven whitelisted names. Numeric values such as Speed are
                                    // stored as the text of the underlying number.
                                    if (name == "Name" || name == "ElementName" || name == "DeviceID" || name == "Speed" || name == "MaximumSpeed" || name == "LinkTechnology" || name == "MACAddress")
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Network Port",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                // Moves to the next instance number after each member.
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Any cast failure reaches the caller as ArgumentException.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the "operatingsystem" section and keeps only Name, OSType and EnabledState from
        /// each Members element as "Operating System" rows. instance_id is the member's position.
        /// </summary>
        private async Task<List<tblinventory>> GetOperatingSystemInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int instance = 0;
                // No rows when the section is missing or empty.
                if (jsonObj["operatingsystem"] != null && jsonObj["operatingsystem"].HasValues)
                {
                    JObject section = (JObject)jsonObj["operatingsystem"];
                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // Only these three fields are kept; a member without any of
                                    // them still advances the counter.
                                    if (name == "Name" || name == "OSType" || name == "EnabledState")
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Operating System",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Cast failures are rethrown as ArgumentException with only the message.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the "physicalcomputersystemview" section and keeps a long whitelist of state,
        /// hardware, processor, memory, BIOS, management firmware and OS fields from each Members
        /// element as "Physical Computer System View" rows, one instance_id per member.
        /// </summary>
        private async Task<List<tblinventory>> GetPhysicalComputerSystemViewInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int instance = 0;
                // A missing or empty section gives no rows.
                if (jsonObj["physicalcomputersystemview"] != null && jsonObj["physicalcomputersystemview"].HasValues)
                {
                    JObject section = (JObject)jsonObj["physicalcomputersystemview"];
                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // Only fields named in this list become rows. A whitelisted
                                    // field holding an object or array throws at the JValue cast.
                                    if (name == "InstanceID" || name == "EnabledState" || name == "RequestedState" || name == "HealthState" || name == "FRUInfoSupported" || name == "Tag" || name == "Manufacturer" || name == "Model" || name == "SKU" || name == "SerialNumber" || name == "Version" || name == "PartNumber" || name == "PowerUtilizationMode" || name == "PowerAllocationLimit" || name == "OneTimeBootSource" || name == "NumberOfProcessors" || name == "NumberOfProcessorCores" || name == "NumberOfProcessorThreads" || name == "ProcessorFamily" || name == "ProcessorCurrentClockSpeed" || name == "ProcessorMaxClockSpeed" || name == "MemoryBlockSize" || name == "MemoryNumberOfBlocks" || name == "MemoryConsumableBlocks" || name == "CurrentBIOSMajorVersion" || name == "CurrentBIOSMinorVersion" || name == "CurrentBIOSRevisionNumber" || name == "CurrentBIOSBuildNumber" || name == "CurrentBIOSVersionString" || name == "CurrentManagementFirmwareBuildNumber" || name == "CurrentManagementFirmwareElementName" || name == "CurrentManagementFirmwareMajorVersion" || name == "CurrentManagementFirmwareMinorVersion" || name == "CurrentManagementFirmwareRevisionNumber" || name == "CurrentManagementFirmwareVersionString" || name == "OSType" || name == "OSVersion" || name == "OSEnabledState")
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Physical Computer System View",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                // The counter tracks the member's position in Members.
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Wraps any failure as ArgumentException.
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Reads the "platformwatchdog" section and keeps the identity, state, status, expiration
        /// action and owner fields in its whitelist as "Platform Watchdog" rows. It follows the
        /// same per-member counting and shared currentTime as the other section readers.
        /// </summary>
        private async Task<List<tblinventory>> GetPlatformWatchdogInventory(JObject jsonObj, int target_id, DateTime currentTime)
        {
            try
            {
                int instance = 0;
                // The section must exist and have content before any cast is tried.
                if (jsonObj["platformwatchdog"] != null && jsonObj["platformwatchdog"].HasValues)
                {
                    JObject section = (JObject)jsonObj["platformwatchdog"];
                    if (section != null)
                    {
                        JArray members = (JArray)section["Members"];
                        if (members != null)
                        {
                            foreach (JToken member in members)
                            {
                                foreach (JProperty property in member)
                                {
                                    string name = property.Name;
                                    // Twenty-one whitelisted names; JSON null values are stored as
                                    // a null value, not the text "null".
                                    if (name == "InstanceID" || name == "ElementName" || name == "Status" || name == "EnabledState" || name == "RequestedState" || name == "HealthState" || name == "CommunicationStatus" || name == "DetailedStatus" || name == "OperatingStatus" || name == "PrimaryStatus" || name == "OtherEnabledState" || name == "EnabledDefault" || name == "TransitioningToState" || name == "ActionOnExpiration" || name == "MonitoredEntityType" || name == "OtherActionOnExpiration" || name == "PrimaryOwnerContact" || name == "PrimaryOwnerName" || name == "StartMode" || name == "LoSID" || name == "LoSOrgID")
                                    {
                                        tblinventory s = new()
                                        {
                                            system_id = target_id,
                                            instance_id = instance,
                                            header = "Platform Watchdog",
                                            key = property.Name,
                                            value = ((JValue)property.Value).Value?.ToString(),
                                            date_updated = currentTime
                                        };
                                        lstInventory.Add(s);
                                    }
                                }
                                // Advances once per Members element.
                                instance++;
                            }
                        }
                    }
                }
                return lstInventory;
            }
            catch (Exception ex)
            {
                // Wraps any cast failure as ArgumentException with only the message kept.
                throw new ArgumentException(ex.Message);
            }
        }

    }
}
