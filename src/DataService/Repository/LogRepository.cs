/*
 * Reads activity log entries through the database function get_logs and manages saved log filter
 * groups. GetAllLogs and GetAllLogsPaged either pass a menu name straight to get_logs or, in
 * custom mode, load a saved group's JSON options and narrow the full result in memory by severity,
 * source and date; the paged variant then hands that list to ToPagedList. AddlogReport inserts,
 * reactivates or edits a group row before running the same in-memory filtering on its saved
 * options. Every query targets the database named by Global.SelectedDatabase at call time, which
 * also decides whether the first get_logs argument is sent as an integer or a boolean.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Primitives;
using System.Security.Principal;
using System.Net.NetworkInformation;
using MelsaNix.Helper;


namespace MelsaNix.DataService.Repository
{
    public class LogRepository : ILogRepository
    {
        /// <summary>
        /// Selector used for entity queries, inserts and saves, each call naming the target
        /// database.
        /// </summary>
        private readonly IDBSelector _context;
        /// <summary>
        /// Supplies the DbContext on which the raw get_logs query runs.
        /// </summary>
        private readonly IDbContextFactory _contextFactory;
        /// <summary>
        /// Writes an activity entry after each filter group is added or updated.
        /// </summary>
        private readonly IUtilitiesRepository utilitiesRepository;
        public LogRepository(IDBSelector _context, IUtilitiesRepository _utilitiesRepository, IDbContextFactory contextFactory)
        {
            this._context = _context;
            this.utilitiesRepository = _utilitiesRepository;
            this._contextFactory = contextFactory;
        }

        /// <summary>
        /// In custom mode menuName holds the name of a saved filter group rather than a menu;
        /// otherwise it is forwarded as the third get_logs argument. Returns an empty list when
        /// custom mode finds no group.
        /// </summary>
        public async Task<IEnumerable<LogDetails>> GetAllLogs(bool isfiltering, string filtername, bool iscustomlogs, string? menuName = null)
        {
            try
            {
                // Fetched per call, so a change of Global.SelectedDatabase takes effect on the
                // next request.
                var context = _contextFactory.GetContext(Global.SelectedDatabase);
                List<LogDetails> logDetails = new List<LogDetails>();
            if (iscustomlogs)
            {
                // Saved log filter groups are the tblGroupNames rows with menu_id 3, matched here
                // by exact name.
                var groupName = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.group_name == menuName && a.menu_id == 3).FirstOrDefaultAsync();
                if (groupName != null)
                {
                  
                    // Parsing first means malformed JSON throws here and reaches the caller as an
                    // ArgumentException from the catch below.
                    JObject json = JObject.Parse(groupName.query_string);
                    LogsfilterOptions userInputlfo = JsonConvert.DeserializeObject<LogsfilterOptions>(json.ToString());

                    string sql = "select * from get_logs({0},{1},{2})";
                        
                    // SQL Server receives the flag as 1 or 0 while other databases get a boolean;
                    // the values are bound as parameters in place of the placeholders. All
                    // matching rows are loaded newest first, and the filters below run in memory
                    // on that list, so they keep its order.
                    logDetails = await context.Set<LogDetails>().FromSqlRaw(sql, Global.SelectedDatabase == "mssql" ? (object)(isfiltering ? 1 : 0) : isfiltering, filtername ?? string.Empty, string.Empty).OrderByDescending(x => x.date_created).ToListAsync();

                    // A severity of null or 0 means all severities are kept.
                    if (userInputlfo.selectedRadio != null && userInputlfo.selectedRadio != 0)
                    {
                        logDetails = logDetails.Where(a => a.severityid == userInputlfo.selectedRadio).ToList();
                    }

                    // An empty source list keeps every source; otherwise only entries whose source
                    // is listed remain.
                    if (userInputlfo.chosenSources.Count > 0)
                    {
                        logDetails = logDetails.Where(s => userInputlfo.chosenSources.Contains(s.source)).ToList();
                    }
                    // Both dates set gives an inclusive range on the full timestamp, so an end
                    // date at midnight drops everything later that day.
                    if (userInputlfo.startDate != null)
                    {
                        if (userInputlfo.endDate != null)
                        {
                            logDetails = logDetails.Where(i => (i.date_created >= userInputlfo.startDate) && (i.date_created <= userInputlfo.endDate)).ToList();
                        }
                    }
                    // With only one date set, the entries of that day are kept.
                    if (userInputlfo.startDate != null)
                    {
                        if (userInputlfo.endDate == null)
                        {
                                  logDetails = logDetails.Where(i => i.date_created.Date == userInputlfo.startDate.Value.Date).ToList();
                              }
                    }
                    // Only an end date set keeps the entries of that calendar day, mirroring the
                    // start-date-only case.
                    if (userInputlfo.startDate == null)
                    {
                        if (userInputlfo.endDate != null)
                        {
                              logDetails = logDetails.Where(i => i.date_created.Date == userInputlfo.endDate.Value.Date).ToList();
                              }
                    }

                }
            }
            else
            {
                // A null, empty or literal "undefined" menu name becomes the empty string before
                // it is bound.
                if (menuName == null || menuName == string.Empty || menuName == "undefined") menuName = string.Empty;
                       
                    string sql = "select * from get_logs({0},{1},{2})";

                     logDetails = await context.Set<LogDetails>().FromSqlRaw(sql, Global.SelectedDatabase == "mssql" ? (object)(isfiltering ? 1 : 0) : isfiltering, filtername ?? string.Empty, menuName).OrderByDescending(x => x.date_created).ToListAsync();
                    
                }
            return logDetails;
            }
            catch (Exception E)
            {
                // Any failure, including a database or JSON error, reaches the caller as an
                // ArgumentException carrying only the original message.
                throw new ArgumentException(E.Message);
            }
        }

        /// <summary>
        /// Same selection and filtering as GetAllLogs; the complete filtered list is then handed to
        /// ToPagedList with the requested page number and size, so paging happens after all rows
        /// are loaded.
        /// </summary>
        public async Task<PagedList<LogDetails>> GetAllLogsPaged(bool isfiltering, string filtername, bool iscustomlogs,LogParameters parameters, string? menuName = null)
        {
            try
            {
                var context = _contextFactory.GetContext(Global.SelectedDatabase);
                List<LogDetails> logDetails = new List<LogDetails>();
                if (iscustomlogs)
                {
                    var groupName = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.group_name == menuName && a.menu_id == 3).FirstOrDefaultAsync();
                    if (groupName != null)
                    {

                        JObject json = JObject.Parse(groupName.query_string);
                        LogsfilterOptions userInputlfo = JsonConvert.DeserializeObject<LogsfilterOptions>(json.ToString());

                        string sql = "select * from get_logs({0},{1},{2})";
                        
                        logDetails = await context.Set<LogDetails>().FromSqlRaw(sql, Global.SelectedDatabase == "mssql" ? (object)(isfiltering ? 1 : 0) : isfiltering, filtername ?? string.Empty, string.Empty).OrderByDescending(x => x.date_created).ToListAsync();
                       

                        if (userInputlfo.selectedRadio != null && userInputlfo.selectedRadio != 0)
                        {
                            logDetails = logDetails.Where(a => a.severityid == userInputlfo.selectedRadio).ToList();
                        }

                        if (userInputlfo.chosenSources.Count > 0)
                        {
                            logDetails = logDetails.Where(s => userInputlfo.chosenSources.Contains(s.source)).ToList();
                        }
                        if (userInputlfo.startDate != null)
                        {
                            if (userInputlfo.endDate != null)
                            {
                                logDetails = logDetails.Where(i => (i.date_created >= userInputlfo.startDate) && (i.date_created <= userInputlfo.endDate)).ToList();
                            }
                        }
                        if (userInputlfo.startDate != null)
                        {
                            if (userInputlfo.endDate == null)
                            {
                                logDetails = logDetails.Where(i => i.date_created.Date == userInputlfo.startDate.Value.Date).ToList();
                            }
                        }
                        if (userInputlfo.startDate == null)
                        {
                            if (userInputlfo.endDate != null)
                            {
                                logDetails = logDetails.Where(i => i.date_created.Date == userInputlfo.endDate.Value.Date).ToList();
                            }
                        }

                    }
                }
                else
                {
                    if (menuName == null || menuName == string.Empty || menuName == "undefined") menuName = string.Empty;
                    
                    string sql = "select * from get_logs({0},{1},{2})";

                    logDetails = await context.Set<LogDetails>().FromSqlRaw(sql, Global.SelectedDatabase == "mssql" ? (object)(isfiltering ? 1 : 0) : isfiltering, filtername ?? string.Empty, menuName).OrderByDescending(x => x.date_created).ToListAsync();
                }
                // When custom mode finds no group, an empty list is still passed on for paging.
                return PagedList<LogDetails>.ToPagedList(logDetails, parameters.PageNumber, parameters.PageSize);
            }
            catch (Exception E)
            {
                throw new ArgumentException(E.Message);
            }
        }

        /// <summary>
        /// Saves the options in toFilterData as a log filter group, then returns the logs those
        /// saved options select. The group is looked up by group_id among menu 3 groups, and
        /// failing that by case-insensitive, trimmed name among master groups for menuid; with no
        /// match a new active row is inserted. On a match, edit mode updates the row; otherwise an
        /// active group throws and an inactive one is reactivated.
        /// </summary>
        public async Task<List<LogDetails>> AddlogReport(string toFilterData, string groupname, string loggedusername, int menuid, bool isedit, int group_id)
        {
            try
            {
                var context = _contextFactory.GetContext(Global.SelectedDatabase);
                List<LogDetails> logDetails = new List<LogDetails>();
                if (string.IsNullOrEmpty(groupname))
                {
                    // Raised before any lookup; the catch re-wraps it with the same message.
                    throw new ArgumentException("enter Filter Group name");
                }

                var groupDetailsval = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.group_id == group_id && a.menu_id == 3).FirstOrDefaultAsync();
                if (groupDetailsval == null)
                {
                    // The projection copies no query_string, and this result only decides between
                    // inserting and updating.
                    groupDetailsval = await _context.Query<tblMasterGroupNames>(Global.SelectedDatabase).Where(mgn => mgn.menu_id == menuid && mgn.group_name.ToLower().Trim() == groupname.ToLower().Trim()).Select(mgn => new tblGroupNames
                    {
                        group_id = mgn.group_id,
                        group_name = mgn.group_name,
                        menu_id = mgn.menu_id,
                        owner = mgn.owner,
                        date_created = mgn.date_created,
                        user_modified = mgn.user_modified,
                        date_modified = mgn.date_modified,
                        is_active = mgn.is_active
                    }).
                    FirstOrDefaultAsync();
                }

                if (groupDetailsval == null)
                {
                    // One local timestamp fills both the creation and modification fields.
                    DateTime createddate = DateTime.Now;
                    tblGroupNames groupDetails = new()
                    {
                        group_name = groupname.Trim(),
                        menu_id = menuid,
                        owner = loggedusername,
                        date_created = createddate,
                        user_modified = loggedusername,
                        date_modified = createddate,
                        query_string = toFilterData,
                        is_active = true,
                    };
                    _context.Add<tblGroupNames>(Global.SelectedDatabase, groupDetails);
                    await _context.SaveChangesAsync(Global.SelectedDatabase);
                    // The activity entry is written only after the save succeeds.
                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Activitylogs", "Added new Filter Group: " + groupDetails.group_name, "Activitylogs", loggedusername);
                }
                else
                {
                    if (isedit == true)
                    {
                        // Re-read by group_id under menu 3; when the earlier match came from the
                        // master table and no such row exists, edit mode changes nothing.
                        var groupDetails = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.menu_id == 3 && a.group_id == group_id).FirstOrDefaultAsync();
                        if (groupDetails != null)
                        {
                            // Edit mode forces the group active, so editing a deactivated group
                            // also restores it.
                            groupDetails.is_active = true;
                            groupDetails.group_name = groupname.Trim();
                            groupDetails.query_string = toFilterData;
                            await _context.SaveChangesAsync(Global.SelectedDatabase);
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Activitylogs", "Updated Filter Group: " + groupDetails.group_name, "Activitylogs", loggedusername);
                        }
                    }
                    else
                    {
                        // Without edit mode the same re-read picks one of three outcomes: an
                        // active row is a duplicate, an inactive row is revived, and no row leads
                        // to a fresh insert.
                        var groupDetails = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.menu_id == 3 && a.group_id == group_id).FirstOrDefaultAsync();
                        if (groupDetails != null && groupDetails.is_active)
                        {
                            throw new ArgumentException(groupname + " group is already exists");
                        }
                        else if (groupDetails != null && groupDetails.is_active == false)
                        {
                            // Reviving overwrites name and saved options; owner and dates are left
                            // as they were.
                            groupDetails.is_active = true;
                            groupDetails.group_name = groupname.Trim();
                            groupDetails.query_string = toFilterData;
                            await _context.SaveChangesAsync(Global.SelectedDatabase);
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Activitylogs", "Updated Filter Group: " + groupDetails.group_name, "Activitylogs", loggedusername);
                        }
                        else
                        {
                            DateTime createddate = DateTime.Now;
                            tblGroupNames groupDetailsval2 = new()
                            {
                                group_name = groupname.Trim(),
                                menu_id = menuid,
                                owner = loggedusername,
                                date_created = createddate,
                                user_modified = loggedusername,
                                date_modified = createddate,
                                query_string = toFilterData,
                                is_active = true,
                            };
                            _context.Add<tblGroupNames>(Global.SelectedDatabase, groupDetailsval2);
                            await _context.SaveChangesAsync(Global.SelectedDatabase);
                            await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Activitylogs", "Added new Filter Group: " + groupDetailsval2.group_name, "Activitylogs", loggedusername);
                        }
                    }


                }

                // Saved names are trimmed, but this lookup uses groupname as passed and menuid
                // instead of 3; when nothing matches, the empty list is returned.
                var group = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.menu_id == menuid && a.group_name == groupname).FirstOrDefaultAsync();
                if (group != null)
                {
                    JObject json = JObject.Parse(group.query_string);
                    LogsfilterOptions userInputlfo = JsonConvert.DeserializeObject<LogsfilterOptions>(json.ToString());

                    // The call text is built with string.Format: no filter flag, empty filter name
                    // and empty menu name, so every log row is read. For other databases the
                    // boolean formats as False.
                    string sql = string.Format("select * from get_logs({0},'{1}','{2}')", Global.SelectedDatabase == "mssql" ? 0 : false, string.Empty, string.Empty);

                    logDetails = await context.Set<LogDetails>().FromSqlRaw(sql).OrderByDescending(x => x.date_created).ToListAsync();


                    // From here the saved options narrow the list exactly as in GetAllLogs.
                    if (userInputlfo.selectedRadio != null && userInputlfo.selectedRadio != 0)
                    {
                        logDetails = logDetails.Where(a => a.severityid == userInputlfo.selectedRadio).ToList();
                    }

                    if (userInputlfo.chosenSources.Count > 0)
                    {
                        logDetails = logDetails.Where(s => userInputlfo.chosenSources.Contains(s.source)).ToList();
                    }
                    if (userInputlfo.startDate != null)
                    {
                        if (userInputlfo.endDate != null)
                        {
                            logDetails = logDetails.Where(i => (i.date_created >= userInputlfo.startDate) && (i.date_created <= userInputlfo.endDate)).ToList();
                        }
                    }
                    if (userInputlfo.startDate != null)
                    {
                        if (userInputlfo.endDate == null)
                        {
                            logDetails = logDetails.Where(i => i.date_created.Date == userInputlfo.startDate.Value.Date).ToList();
                        }
                    }
                    if (userInputlfo.startDate == null)
                    {
                        if (userInputlfo.endDate != null)
                        {
                            logDetails = logDetails.Where(i => i.date_created.Date == userInputlfo.endDate.Value.Date).ToList();
                        }
                    }

                }
                return logDetails;
            }
            catch (Exception E)
            {
                // Wraps every failure, including the duplicate-group error, as an
                // ArgumentException with the same message.
                throw new ArgumentException(E.Message);
            }
        }

        /// <summary>
        /// Returns every row of tblMasterSeverity from the selected database, unfiltered.
        /// </summary>
        public async Task<List<tblMasterSeverity>> Masterseverity()
        {
            List<tblMasterSeverity> masterLabel = await _context.Query<tblMasterSeverity>(Global.SelectedDatabase).ToListAsync();
            return masterLabel;
        }
        /// <summary>
        /// Adds and saves one activity log row synchronously, blocking until the save completes.
        /// </summary>
        public void AddLogs(tblActivityLog log)
        {
            _context.Add<tblActivityLog>(Global.SelectedDatabase,log);
            _context.SaveChanges(Global.SelectedDatabase);
        }

    }
}
