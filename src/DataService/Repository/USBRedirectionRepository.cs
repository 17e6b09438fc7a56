using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.Hosting;
namespace MelsaNix.DataService.Repository
{
    public class USBRedirectionRepository : IUSBRedirectionRepository
    {
        private IDBSelector _context;
        private readonly IDbContextFactory _contextFactory;

        HttpWebRequest httprequest;
        private readonly IUtilitiesRepository utilitiesRepository;
        private readonly IAuthenticationRepository authenticateRepository;

        private readonly ILogger<USBRedirectionRepository> _logger;

        //Create singleton object instance for SignalR notification
        private Microsoft.AspNetCore.SignalR.IHubContext<NotifyHub, INotifyHub> _hubContext;

        public USBRedirectionRepository(IDBSelector _context, ILogger<USBRedirectionRepository> logger, IUtilitiesRepository _utilitiesRepository, IAuthenticationRepository _authenticateRepository, IHubContext<NotifyHub, INotifyHub> hubContext,
            IDbContextFactory contextFactory)
        {
            utilitiesRepository = _utilitiesRepository;
            authenticateRepository = _authenticateRepository;
            this._context = _context;
            _logger = logger;
            _hubContext = hubContext;
            _contextFactory = contextFactory;
        }

        //Get USB redirection
        public async Task<List<USBRedirectionMember>> GetUSBRedirection(string systemName, int target_id, string username, string session_id, string group_name, string connection_id)
        {
            int eventId = 0; string originIP = ""; string sessionIDName = "";
            int currenteventCount = 1; int NoOfDevices = 1; int processcount = 0;
            try
            {
                #region Get Intel AMT Target Details
              

                _context = _contextFactory.Create(systemName);
                tblsystems IntelAMTDetails = _context.tblsystems.Where(q => q.Id == target_id).FirstOrDefault();

                #endregion

                #region Validate User permission to perform control action
                
                originIP = group_name.Split('|')[2]?.ToString().Replace("_", ":");
                sessionIDName = group_name.Split('|')[1]?.ToString().Trim() + "@" + systemName;
                group_name = group_name.Split('|')[0];

               
                bool valid = false;
                User _user = _context.tblusers.Where(x => x.UserName.ToLower() == username.ToLower()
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
                    //check target connectivity
                    ValidCredential Credentials = await utilitiesRepository.CheckConnection(username,session_id,group_name,target_id,systemName,connection_id);
                    if (Credentials.status == "NoResponse")
                    {
                       List<USBRedirectionMember> members = new List<USBRedirectionMember>();
                        var member = new USBRedirectionMember
                        {
                            status = Credentials.status,
                            message = Credentials.message,
                            ConnectionMode = null,
                            ElementName = null,
                            EnabledState = null,
                            InstanceNumber = null,
                            RedirectionName = null,
                            RequestedState = null
                        };
                        members.Add(member);
                        return members;
                    }
                    else if (Credentials.status == "Unauthorized")
                    {
                        List<USBRedirectionMember> members = new List<USBRedirectionMember>();
                        var member = new USBRedirectionMember
                        {
                            status = Credentials.status,
                            message = Credentials.message,
                            ConnectionMode = null,
                            ElementName = null,
                            EnabledState = null,
                            InstanceNumber = null,
                            RedirectionName = null,
                            RequestedState = null
                        };
                        members.Add(member);
                        return members;
                    }

                    else if (Credentials.status == "LockedUser")
                    {
                        List<USBRedirectionMember> members = new List<USBRedirectionMember>();
                        var member = new USBRedirectionMember
                        {
                            status = Credentials.status,
                            message = Credentials.message,
                            ConnectionMode = null,
                            ElementName = null,
                            EnabledState = null,
                            InstanceNumber = null,
                            RedirectionName = null,
                            RequestedState = null
                        };
                        members.Add(member);
                        return members;
                    }


                    await Task.CompletedTask;
                    #endregion

                    #region Authenticate HTTP BASIC with AMT login credentials
                    if (Source_Files.Global.target_settings[target_id].Bulk_bootTargetsetting == false)
                    {
                        //Noti stat get started for: USB redirections
                        //--------NOTIFICATIO START------------------------------
                        eventId = 1012;
                        var targetIds = new[] { target_id };
                        //--------NOTIFICATIO END------------------------------
                        //---------NOTIFICATION-----------------------------
                        var notifyMessage = new
                        {
                            message = "Getting USB redirection from " + systemName + ""
                        };

                        // Broadcast notification
                        await _hubContext.Clients.All.broadcastMessage(username, notifyMessage);

                        // Create event
                        var events = new Events();
                        events = Global.CreateEvent(username, originIP, "USB REDIRECTION VIEWED", eventId, systemName, "", originIP, target_id);
                        //Update event (last one event)
                        Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                                 "Target: " + systemName, sessionIDName: sessionIDName);

                        //save notification "info" for all devices
                        await utilitiesRepository.SaveNotifications_System(events, systemName, session_id, username, "UI", Sendsuccess: true, Sendinfo: false, SenderrorinBulk: true, SendSuccessinBulk: true, Sendinfoinbulk: false, targetIds: targetIds);

                    }
                        var response = GetUSBredirectionfromDB(systemName, target_id, await utilitiesRepository.GetvalidJSON(username, 0, systemName, Source_Files.Global.usbRedirection, "", 0), username);

                    return response.Result;
                    #endregion
                }
                else
                {
                    
                    List<USBRedirectionMember> members = new List<USBRedirectionMember>();
                    var member = new USBRedirectionMember
                    {
                        status = "Error",
                        message = "Target Permission Denied! Please contact Administrator",
                        ConnectionMode = null,
                        ElementName = null,
                        EnabledState = null,
                        InstanceNumber = null,
                        RedirectionName = null,
                        RequestedState = null
                    };
                    members.Add(member);
                    return members;

                }


            }
            catch (Exception ex)
            {
                var events = new Events();
                events = Global.CreateEvent(username, originIP, "USB REDIRECTION VIEWED", eventId, systemName, "", originIP, target_id);
                //Update event (last one event)
                Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                         "Target: " + systemName, sessionIDName: sessionIDName);

                // save notification to "Error" 
                utilitiesRepository.SaveNotifications_Error(events.eventId.ToString(), events.eventName, events.eventDescr.Replace("{User}", username), systemName, "Error", session_id, username, "UI", Sendsuccess: false, Senderror: true, Senderrorinbulk: false, Sendinfoinbulk: false, Sendsuccessinbulk: false);

                Global.WriteErrorLog(ex, "USB REDIRECTION", systemName);
#if DEBUG
                throw new Exception("Error:- " + ex.Message);
#endif
                List<USBRedirectionMember> members = new List<USBRedirectionMember>();
                var member = new USBRedirectionMember
                {
                    status = "Error",
                    message = "Error:- " + ex.Message,
                    ConnectionMode = null,
                    ElementName = null,
                    EnabledState = null,
                    InstanceNumber = null,
                    RedirectionName = null,
                    RequestedState = null
                };
                members.Add(member);
                return members;

            }
        }

        //shows the usb redirection data for GetUSBRedirection
        public async Task<List<USBRedirectionMember>> GetUSBredirectionfromDB(string system_name, int system_id, string json_response, string user_id)
        {
            List<USBRedirectionMember> USB = new List<USBRedirectionMember>();
            try
            {
                JArray members = new JArray();
                JObject data = JObject.Parse(json_response); //parses the string response from target to Jobj string, datetime, date
                       try
                		        {
                			        Source_Files.Global.CheckHostError(data, system_name);
                		        }
                		        catch (Exception ex)
                		        {
                			        throw new Exception("Error: " + ex.Message);
                		        }

                members = (JArray)data["Members"];
                USB = new List<USBRedirectionMember>();
                foreach (var member in members)
                {
                    //send the members USB to the USB code for frontend
                    USB.Add(new USBRedirectionMember(
                        member["ConnectionMode"].Value<string>(),
                        member["ElementName"].Value<string>(),
                        member["EnabledState"].Value<string>(),
                        member["InstanceNumber"].Value<int>(),
                        member["RedirectionName"].Value<string>(),
                        member["RequestedState"].Value<string>()));
                }

            }
            catch (Exception e)
            {
                throw new ArgumentException(e.Message);
            }
            return USB;
        }


        //Post USB redirection connect/disconnect
        public async Task<CommandError> ConnectDisconnect(string systemName, int target_Id, string URL, string action, int instanceNumber, string username, string session_id, string group_name, string connection_id)
        {
            int eventId = 0; string originIP = ""; string sessionIDName = "";
            int currenteventCount = 1; int NoOfDevices = 1; int processcount = 0;
            _context = _contextFactory.Create(systemName);
            try
            {
                #region Get Intel AMT Target Details
                tblsystems IntelAMTDetails = _context.tblsystems.Where(q => q.Id == target_Id).FirstOrDefault();
                #endregion

                #region Validate User permission to perform control action
                originIP = group_name.Split('|')[2]?.ToString().Replace("_", ":");
                sessionIDName = group_name.Split('|')[1]?.ToString().Trim() + "@" + systemName;
                group_name = group_name.Split('|')[0];

                bool valid = false;
                User _user = _context.tblusers.Where(x => x.UserName.ToLower() == username.ToLower() && x.IsActive == true && x.IsDeleted == false).FirstOrDefault();
                if (_user != null)
                {
                    valid = Source_Files.Global.ValidateUserForAction(username, group_name, systemName, _user.IsAndroidUser);

                    if (valid)
                    {
                        valid = Source_Files.Global.IsSystemStored(target_Id);

                    }
                }

                #endregion

                #region Check whether target connection is alive
                ValidCredential Credentials = await utilitiesRepository.CheckConnection(username, session_id, group_name, target_Id, systemName, connection_id);
                if (Credentials.status == "NoResponse")
                {
                    CommandError dres = new CommandError();
                    var code = HttpStatusCode.RequestTimeout;
                    dres.code = code.ToString();
                    return dres;
                }
                else if (Credentials.status == "Unauthorized" || Credentials.status == "LockedUser")
                {
                    CommandError dres = new CommandError();
                    var code = HttpStatusCode.RequestTimeout;
                    dres.code = code.ToString();
                    dres.message = Credentials.message;
                    return dres;
                }
                await Task.CompletedTask;
                #endregion

                if (Source_Files.Global.target_settings[target_Id].Bulk_bootTargetsetting == false)
                {
                    #region Build request parameters
                    if (valid)
                    {
                        if (action == "connect")
                        {
                            //Noti stat get started for: USB redirection connect
                            //--------NOTIFICATIO START------------------------------
                            eventId = 1014;
                            var targetIds = new[] { target_Id };
                            //--------NOTIFICATIO END------------------------------
                            //---------NOTIFICATION-----------------------------
                            var notifyMessage = new
                            {
                                message = "Activating USB Redirection on " + systemName + ""
                            };

                            // Broadcast notification
                            await _hubContext.Clients.All.broadcastMessage(username, notifyMessage);

                            // Create event
                            var events = new Events();
                            events = Global.CreateEvent(username, originIP, "USB REDIRECTION CONNECTED", eventId, systemName, "", originIP, target_Id);
                            //Update event (last one event)
                            Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                                     "Target: " + systemName, sessionIDName: sessionIDName);

                            
                            //save notification "info" for all devices
                            await utilitiesRepository.SaveNotifications_System(events, systemName, session_id, username, "UI", Sendsuccess: true, Sendinfo: false, SenderrorinBulk: true, SendSuccessinBulk: true, Sendinfoinbulk: false, targetIds: targetIds);

                        }
                        else
                        {
                            //Noti stat get started for: USB redirection disconnect
                            //--------NOTIFICATIO START------------------------------
                            eventId = 1015;
                            //--------NOTIFICATIO END------------------------------
                            //---------NOTIFICATION-----------------------------
                            var notifyMessage = new
                            {
                                message = "Deactivating USB Redirection on " + systemName + ""
                            };

                            // Broadcast notification
                            await _hubContext.Clients.All.broadcastMessage(username, notifyMessage);

                            // Create event
                            var events = new Events();
                            events = Global.CreateEvent(username, originIP, "USB REDIRECTION DISCONNECTED", eventId, systemName, "", originIP, target_Id);
                            //Update event (last one event)
                            Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount, "Target: " + systemName, sessionIDName: sessionIDName);

                            var targetIds = new[] { target_Id };

                            //save notification "info" for all devices
                            await utilitiesRepository.SaveNotifications_System(events, systemName, session_id, username, "UI", Sendsuccess: true, Sendinfo: false, SenderrorinBulk: true, SendSuccessinBulk: true, Sendinfoinbulk: false, targetIds: targetIds);

                        }

                        #region Send command request
                        string method = action == "connect" ? "NotifyUserOfGetUsbRedirection" : "NotifyUserOfRevokeUsbRedirection";
                        CommandError commandError = await utilitiesRepository.ProcessRequest(method, IntelAMTDetails.DeviceAddress, username, IntelAMTDetails.AmtUserName, IntelAMTDetails.AmtPassword, instanceNumber, IntelAMTDetails.Id, systemName, URL);
                        #endregion
                        return commandError;
                    }
                    else
                    {
                        CommandError dres = new CommandError();
                        var code = HttpStatusCode.Forbidden;
                        dres.code = code.ToString();
                        return dres;
                    }
                    #endregion
                }
                else
                {
                    CommandError commandError = new CommandError();
                    commandError.status = "Success";

                    return commandError;
                }
            }
            catch (Exception ex)
            {
                var events = new Events();
                await utilitiesRepository.EventsSave(Global.DeviceConnectivity(username, originIP, target_Id, 0, username, "Connect", null, "USB Redirection"));
                Source_Files.Global.UpdateEvent(events.eventDescr.Replace("{User}", username), events.eventId, username, username, originIP, currenteventCount, NoOfDevices, ++processcount,
                         "Target: " + systemName, sessionIDName: sessionIDName);

                // save connection error notifications
                utilitiesRepository.SaveNotifications_Error(events.eventId.ToString(), events.eventName, events.eventDescr.Replace("{User}", username), systemName, "Error", session_id, username, "UI", Sendsuccess: false, Senderror: true, Senderrorinbulk: false, Sendinfoinbulk: false, Sendsuccessinbulk: false);

                Global.WriteErrorLog(ex, "USB REDIRECTION", systemName);
#if DEBUG
                throw new Exception("Error: " + ex.Message);
#endif
                CommandError dres = new CommandError();
                dres.code = HttpStatusCode.BadRequest.ToString();
                return dres;
            }
        }
    }
}
