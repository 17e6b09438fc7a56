using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
namespace MelsaNix.DataService.Repository
{
    public class TextRedirectionRepository : ITextRedirectionRepository
    {
        HttpWebRequest httprequest;
        private IDBSelector context;
        private readonly IDbContextFactory _contextFactory;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;

        private readonly ILogger<BootRepository> _logger;

        //Create singleton object instance for SignalR notification
        private Microsoft.AspNetCore.SignalR.IHubContext<NotifyHub, INotifyHub> _hubContext;

        public TextRedirectionRepository(IDBSelector _context, ILogger<BootRepository> logger, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext,
            IDbContextFactory contextFactory)
        {
            context = _context;
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            _logger = logger;
            _hubContext = hubContext;
            _contextFactory = contextFactory;
        }

        //Get text redirection
        public async Task<TextRedirectionCollection> GetTextRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
        {

            int eventId = 0; string originIP = ""; string sessionIDName = "";
            int currenteventCount = 1; int NoOfDevices = 1; int processcount = 0;
            try
            {
                #region Get Intel AMT Target Details

              

                context = _contextFactory.Create(systemName);
                TextRedirectionCollection drivecontext = new TextRedirectionCollection();
                tblsystems IntelAMTDetails = context.tblsystems.Where(q => q.Id == target_id).FirstOrDefault();

                #endregion

                #region Validate User permission to perform control action
                originIP = group_name.Split('|')[2]?.ToString().Replace("_", ":");
                sessionIDName = group_name.Split('|')[1]?.ToString().Trim() + "@" + systemName;
                group_name = group_name.Split('|')[0];
           
                bool valid = false;
                User _user = context.tblusers.Where(x => x.UserName.ToLower() == username.ToLower()
                       && x.IsActive == true && x.IsDeleted == false).FirstOrDefault();
                if (_user != null)
                {
                    valid = Source_Files.Global.ValidateUserForAction(username, group_name, systemName, _user.IsAndroidUser);

                    if (valid)
                    {
                        valid = Source_Files.Global.IsSystemStored(target_id);

                    }
                }

                #endregion

                if (valid)
                {

                    #region Create HTTP web request
                    #region Check whether remote target connectivity
                    //verify target connectivity

                    ValidCredential Credentials = await utilitiesRepository.CheckConnection(username, session_id, group_name, target_id, systemName, connection_id);
                    #endregion
                    if (Credentials.status == "NoResponse")
                    {
                        drivecontext = new TextRedirectionCollection();
                        drivecontext.code = HttpStatusCode.RequestTimeout.ToString();
                        drivecontext.status = Credentials.status;
                        drivecontext.message = Credentials.message;
                        return drivecontext;
                    }
                    else if (Credentials.status == "Unauthorized" || Credentials.status == "LockedUser")
                    {
                        drivecontext = new TextRedirectionCollection();
                        drivecontext.code = HttpStatusCode.RequestTimeout.ToString();
                        drivecontext.status = Credentials.status;
                        drivecontext.message = Credentials.message;
                        return drivecontext;
                    }

                        await Task.CompletedTask;
                    #endregion
                    #region Fetch Text redirection from target
                    if (Source_Files.Global.target_settings[target_id].Bulk_bootTargetsetting == false)
                    {
                        //Noti stat get started for: TextRedirections
                        //--------NOTIFICATIO START------------------------------
                        eventId = 1008;
                        var targetIds = new[] { target_id };
                        //--------NOTIFICATIO END------------------------------
                        //---------NOTIFICATION-----------------------------
                        var notifyMessage = new
                        {
                            message = "Getting Text redirection from " + systemName + ""
                        };

                        // Broadcast notification
                        await _hubContext.Clients.All.broadcastMessage(username, notifyMessage);
                        // Create event
                        var events = new Events();
                        events = Global.CreateEvent(username, originIP, "TEXT REDIRECTION VIEWED", eventId, systemName, "", originIP, target_id);
                        //Update event (last one event)
                        Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                                 "Target: " + systemName, sessionIDName: sessionIDName);



                        //save notification "info" for all devices
                        await utilitiesRepository.SaveNotifications_System(events, systemName, session_id, username, "UI", Sendsuccess: true, Sendinfo: false, SenderrorinBulk: true, SendSuccessinBulk: true, Sendinfoinbulk: false, targetIds: targetIds);
                    }

                        drivecontext = await GetTextredirectionfromDB(systemName, target_id, await utilitiesRepository.GetvalidJSON(username, 0, systemName, Source_Files.Global.getbioscommandfile, "", 0), username);


                    if (drivecontext != null)
                    {
                        if (drivecontext.code == null || drivecontext.code == "")
                        {
                            drivecontext.code = HttpStatusCode.OK.ToString();
                        }
                    }
                    else
                    {
                        drivecontext = new TextRedirectionCollection();
                        drivecontext.code = HttpStatusCode.NotFound.ToString();
                    }
                    #endregion
                }
                else
                {
                    drivecontext = new TextRedirectionCollection();
                    drivecontext.code = HttpStatusCode.Forbidden.ToString();
                    drivecontext.message = "0_" + HttpStatusCode.Forbidden.ToString();
                }
                return Global.TextResponse(drivecontext);
            }
            catch (Exception ex)
            {
                var events = new Events();
                events = Global.CreateEvent(username, originIP, "TEXT REDIRECTION VIEWED", eventId, systemName, "", originIP, target_id);
                //Update event (last one event)
                Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                         "Target: " + systemName, sessionIDName: sessionIDName);

                // save notification to "Error" 
                utilitiesRepository.SaveNotifications_Error(events.eventId.ToString(), events.eventName, events.eventDescr.Replace("{User}", username), systemName, "Error", session_id, username, "UI", Sendsuccess: false, Senderror: true, Senderrorinbulk: false, Sendinfoinbulk: false, Sendsuccessinbulk: false);

                Global.WriteErrorLog(ex, "TEXT REDIRECTION", systemName);
#if DEBUG
                throw new Exception("Error:- " + ex.Message);
#endif
                TextRedirectionCollection dres = new TextRedirectionCollection();
                dres.code = HttpStatusCode.BadRequest.ToString();
                return Global.TextResponse(dres);
            }

        }

        //shows the text redirection data and reponse for GetTextRedirection
        public async Task<TextRedirectionCollection> GetTextredirectionfromDB(string system_name, int system_id, string json_response, string user_id)
        {
            try
            {
                ValidCredential Credentials = await utilitiesRepository.CheckConnection(user_id, "", "", system_id, system_name, ""); //this will check target allive or not
                TextRedirectionCollection txt = new TextRedirectionCollection();
                if (Credentials.status == "NoResponse")
                {
                    txt = new TextRedirectionCollection();
                    txt.code = HttpStatusCode.RequestTimeout.ToString();
                    txt.message = Credentials.message;
                    return txt;
                }
                else if (Credentials.status == "LockedUser")
                {
                    txt = new TextRedirectionCollection();
                    txt.code = HttpStatusCode.RequestTimeout.ToString();
                    txt.message = "User is Locked Please Contact Admin!!";
                    return txt;
                }
                JObject data = JObject.Parse(json_response);
                Source_Files.Global.CheckHostError(data, system_name);
                txt.Members = data["Members"]!.Select(m => new TextRedirectionMember(null, null, (string?)m["ElementName"], (string?)m["EnabledState"], (int)m["InstanceNumber"]!,
                    (string?)m["Name"], (int)m["PortNumber"]!, (string?)m["ProtocolType"], (string?)m["RequestedState"], (string?)m["TextFlowType"])).ToList();
                return txt;
            }

            catch (Exception e)
            {
                return null;
            }
            return null;
        }


        public async Task<DashResponse> ConnectDisconnect(string systemName, int target_id, string action, int instanceNumber, string username, string session_id, string group_name, string connection_id)
        {
            int eventId = 0; string originIP = ""; string sessionIDName = "";
            int currenteventCount = 1; int NoOfDevices = 1; int processcount = 0;
            context = _contextFactory.Create(systemName);
            try
            {
                #region Get page loader setting from database on target and console
                tblDashSettings DashSettings;
                if (Source_Files.Global.user_settings.ContainsKey(username))
                {
                    DashSettings = Source_Files.Global.user_settings[username];
                    if (DashSettings.ConnectWaitingTime == -1)
                    {
                        Source_Files.Global.Fetch_console_settings(username);
                        DashSettings = Source_Files.Global.user_settings[username];
                    }
                }
                else
                {
                    Source_Files.Global.Fetch_console_settings(username);
                    DashSettings = Source_Files.Global.user_settings[username];
                }

                #endregion

                #region Get Intel AMT Target Details 
                tblsystems IntelAMTDetails = context.tblsystems.Where(q => q.Id == target_id).FirstOrDefault();
                #endregion

                #region Validate User permission to perform control action
                originIP = group_name.Split('|')[2]?.ToString().Replace("_", ":");
                sessionIDName = group_name.Split('|')[1]?.ToString().Trim() + "@" + systemName;
                group_name = group_name.Split('|')[0];

                bool valid = false;
                User _user = context.tblusers.Where(x => x.UserName.ToLower() == username.ToLower() && x.IsActive == true && x.IsDeleted == false).FirstOrDefault();
                if (_user != null)
                {
                    valid = Source_Files.Global.ValidateUserForAction(username, group_name, systemName, _user.IsAndroidUser);

                    if (valid)
                    {
                        valid = Source_Files.Global.IsSystemStored(target_id);

                    }
                }

                #endregion

                #region Check whether target connection is alive
                //verify target connectivity
                ValidCredential Credentials = await utilitiesRepository.CheckConnection(username, session_id, group_name, target_id, systemName, connection_id);
                if (Credentials.status == "NoResponse")
                {
                    DashResponse dres = new DashResponse();

                    var code = HttpStatusCode.RequestTimeout;

                    dres.code = code.ToString();
                    return dres;
                }
                else if (Credentials.status == "Unauthorized" || Credentials.status == "LockedUser")
                {
                    DashResponse dres = new DashResponse();

                    var code = HttpStatusCode.RequestTimeout;

                    dres.code = code.ToString();
                    dres.message = Credentials.message;
                    return dres;
                }
                await Task.CompletedTask;
                #endregion
                if (Source_Files.Global.target_settings[target_id].Bulk_bootTargetsetting == false)
                {
                    #region Build command request
                    if (valid)
                    {
                        string method = string.Empty;
                        if (action == "connect")
                        {
                            method = "NotifyUserOfGetText";

                            //Noti stat get started for: text redirection connect
                            //--------NOTIFICATIO START------------------------------
                            eventId = 1010;
                            var targetIds = new[] { target_id };
                            //--------NOTIFICATIO END------------------------------
                            //---------NOTIFICATION-----------------------------
                            var notifyMessage = new
                            {
                                message = "Activating Text redirection on " + systemName + ""
                            };

                            // Broadcast notification
                            await _hubContext.Clients.All.broadcastMessage(username, notifyMessage);

                            // Create event
                            var events = new Events();
                            events = Global.CreateEvent(username, originIP, "TEXT REDIRECTION CONNECTED", eventId, systemName, "", originIP, target_id);
                            //Update event (last one event)
                            Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                                     "Target: " + systemName, sessionIDName: sessionIDName);


                            //save notification "info" for all devices
                            await utilitiesRepository.SaveNotifications_System(events, systemName, session_id, username, "UI", Sendsuccess: true, Sendinfo: false, SenderrorinBulk: true, SendSuccessinBulk: true, Sendinfoinbulk: false, targetIds: targetIds);

                        }
                        else
                        {
                            method = "NotifyUserOfRevokeText";

                            //Noti stat get started for: text redirection disconnect
                            //--------NOTIFICATIO START------------------------------
                            eventId = 1011;
                            //--------NOTIFICATIO END------------------------------
                            //---------NOTIFICATION-----------------------------
                            var notifyMessage = new
                            {
                                message = "Deactivating Text redirection on " + systemName + ""
                            };

                            // Broadcast notification
                            await _hubContext.Clients.All.broadcastMessage(username, notifyMessage);

                            // Create event
                            var events = new Events();
                            events = Global.CreateEvent(username, originIP, "TEXT REDIRECTION DISCONNECTED", eventId, systemName, "", originIP, target_id);
                            //Update event (last one event)
                            Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                                     "Target: " + systemName, sessionIDName: sessionIDName);

                            var targetIds = new[] { target_id };

                            //save notification "info" for all devices
                            await utilitiesRepository.SaveNotifications_System(events, systemName, session_id, username, "UI", Sendsuccess: true, Sendinfo: false, SenderrorinBulk: true, SendSuccessinBulk: true, Sendinfoinbulk: false, targetIds: targetIds);

                        }

                        #region Send command request
                        CommandError commandError = await utilitiesRepository.ProcessRequest(method, IntelAMTDetails.DeviceAddress, username, IntelAMTDetails.AmtUserName, IntelAMTDetails.AmtPassword, instanceNumber, IntelAMTDetails.Id, systemName);
                        #endregion

                        #region Fill response JSON
                        DashResponse dashResponse = new DashResponse();
                        if (commandError.status == "Success")
                        {
                            #region Check status till console setting
                            await Task.Delay(DashSettings.ConnectWaitingTime * 1000);
                            #endregion
                            dashResponse.consoleMessage = action == "connect" ? "Text redirection connected succesfully.." : "Text redirection disconnected succesfully..";
                            dashResponse.targetMessage = action == "connect" ? "User has enabled Text Redirection…" : "User has disabled Text Redirection…";
                            var code = HttpStatusCode.OK;
                            dashResponse.code = code.ToString();
                            dashResponse.status = commandError.status;
                        }
                        else
                        {
                            dashResponse.consoleMessage = action == "connect" ? "Failed to connect the text redirection" : "Failed to disconnect the text redirection.";
                            dashResponse.targetMessage = action == "connect" ? "Failed to connect the text redirection" : "Failed to disconnect the text redirection.";
                            var code = HttpStatusCode.InternalServerError;
                            dashResponse.code = code.ToString();
                            dashResponse.status = "Failed";
                        }
                        #endregion

                        return dashResponse;
                    }
                    else
                    {
                        DashResponse dres = new DashResponse();
                        dres.status = "Failed";
                        var code = HttpStatusCode.Forbidden;
                        dres.code = code.ToString();
                        return dres;
                    }
                    #endregion
                }
                else
                {
                    #region Fill response JSON
                    DashResponse dashResponse = new DashResponse();
                    var code = HttpStatusCode.OK;
                    dashResponse.code = code.ToString();
                    dashResponse.status = "Success";
                    #endregion

                    return dashResponse;
                }

            }
            catch (Exception ex)
            {
                var events = new Events();
                await utilitiesRepository.EventsSave(Global.DeviceConnectivity(username, originIP, target_id, 0, username, "Connect", null, "Text Redirection"));
                Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                         "Target: " + systemName, sessionIDName: sessionIDName);

                // save connection error notifications
                utilitiesRepository.SaveNotifications_Error(events.eventId.ToString(), events.eventName, events.eventDescr.Replace("{User}", username), systemName, "Error", session_id, username, "UI", Sendsuccess: false, Senderror: true, Senderrorinbulk: false, Sendinfoinbulk: false, Sendsuccessinbulk: false);

                Global.WriteErrorLog(ex, "TEXT REDIRECTION", systemName);
#if DEBUG
                throw new Exception("Error:- " + ex.Message);
#endif
                DashResponse dres = new DashResponse();
                dres.code = HttpStatusCode.BadRequest.ToString();
                return dres;
            }
        }

    }
}
