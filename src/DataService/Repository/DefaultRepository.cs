/*
 * Refreshes the recorded power state of every managed system. For each tblsystems row it gets the
 * power status URL through GetvalidJSON, sends the request and reads the JSON reply. An error
 * reply marks the system Off and stages removal of its tblinventory rows. A normal reply stores
 * PowerState and runs DiscoverByNameOrIp for that system. One save after the loop writes all the
 * changes.
 */
using MelsaNix.DataAccess;
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using BCrypt.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.ObjectPool;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Data;
using System.IO.Compression;
using System.Net;
using static System.Net.Mime.MediaTypeNames;

namespace MelsaNix.DataService.Repository
{
    public class DefaultRepository : IDefaultRepository
    {
        public readonly IDBSelector context;
        private readonly IDiscoverRepository discoverRepository;
        private HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;
        private readonly ILogger<DiscoverRepository> _logger;
        Dictionary<int, object> Technical_To_HumanReadable_Name_Mapping = new Dictionary<int, object>();
        private IHubContext<NotifyHub, INotifyHub> _hubContext;
        public DefaultRepository(IDBSelector _context , IDiscoverRepository _discoverRepository, ILogger<DiscoverRepository> logger, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext)
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            discoverRepository = _discoverRepository;
            context = _context;
            _hubContext = hubContext;
            _logger = logger;
        }

        public async Task<List<tblsystems>> GetAllTargetCurrentPowerstatus()
        {
            string PowerState = string.Empty;
            List<tblsystems> allTargets;

            try
            {
                // Get all target data from tblsystems table
                allTargets = await context.Query<tblsystems>(Global.SelectedDatabase).ToListAsync();

                // Systems are handled one at a time, each awaited in turn. An exception on any
                // system aborts the loop before the save, so the changes for earlier systems are
                // not written either.
                foreach (tblsystems target in allTargets)
                {
                    JObject errObj = new JObject();
                    int errorCode = 0;
                    string eventAffectedIP = string.Empty;
                    string responseData = null;
                    string jsonresponse = string.Empty;
                    string selectedradioitem = string.Empty;

                    _logger.LogInformation("Getting available power status on: " + target.dnsname);

                    // Get power status URL
                    jsonresponse = await utilitiesRepository.GetvalidJSON(string.Empty, 0, target.dnsname, Global.powerstatus, string.Empty, 0, null, string.Empty, string.Empty, 0, false, "");
                    // The string returned by GetvalidJSON becomes the input to
                    // Global.ConstructHttpRequest.
                    httprequest = Global.ConstructHttpRequest(jsonresponse);

                    responseData = await utilitiesRepository.RestRequestAsync(httprequest, "powerstatus");
                    JObject jsonResult = JObject.Parse(responseData);

                    // Exceptions from CheckHostError are ignored, so an error reply is handled by
                    // the key checks below instead of ending the loop.
                    try
                    {
                        Global.CheckHostError(jsonResult, target.dnsname);
                    }
                    catch (Exception)
                    {
                    }

                    // Two error shapes are accepted: an error object holding ErrorCode, or
                    // ErrorCode at the top level. Either way the system is marked Off and its
                    // inventory rows are staged for removal. If that ErrorCode is 0, errorCode
                    // stays 0 and the PowerState branch below still runs.
                    if (jsonResult.ContainsKey("error"))
                    {
                        errObj = (JObject)jsonResult["error"];
                        errorCode = errObj["ErrorCode"].Value<int>();
                        target.last_powerstate = "Off";
                        var targetId = target.system_id;
                        List<tblinventory> fwinventory = context.Query<tblinventory>(Global.SelectedDatabase)
                            .Where(p => p.system_id == targetId).ToList();
                        context.RemoveRange<tblinventory>(Global.SelectedDatabase, fwinventory);
                    }
                    else if (jsonResult.ContainsKey("ErrorCode"))
                    {
                        errorCode = jsonResult["ErrorCode"].Value<int>();
                        target.last_powerstate = "Off";
                        var targetId = target.system_id;
                        List<tblinventory> fwinventory = context.Query<tblinventory>(Global.SelectedDatabase)
                            .Where(p => p.system_id == targetId).ToList();
                        context.RemoveRange<tblinventory>(Global.SelectedDatabase, fwinventory);
                    }

                    if (errorCode == 0)
                    {
                        // The reply's PowerState string is stored exactly as received.
                        PowerState = jsonResult["PowerState"].Value<string>();
                        _logger.LogInformation("Current power status on : " + target.dnsname + "is " + PowerState);
                        target.last_powerstate = PowerState;

                        SystemInfoDetails discoverResult = await discoverRepository.DiscoverByNameOrIp(target.dnsname, selectedradioitem);
                    }

                }

                // Save changes to the database
                await context.SaveChangesAsync(Global.SelectedDatabase);
            }
            catch (Exception ex)
            {
                // The rewrap keeps only the message, so callers get ArgumentException whatever
                // failed.
                throw new ArgumentException(ex.Message);
            }

            return allTargets;
        }
    }
}
