/*
 * Lists, creates, renames, reactivates and removes groups that are stored in two tables,
 * tblGroupNames and tblMasterGroupNames, reading both through _context for
 * Global.SelectedDatabase. Lookups try tblGroupNames first and fall back to a master row projected
 * into a tblGroupNames object, so callers get one shape from either table. Removing a group mostly
 * flips is_active rather than deleting rows, and UpdateGroup sends such changes to the master row
 * when the group exists only there. The class also clears event records, reads a system's stored
 * credential, and calls two database search functions. Most methods catch any exception and
 * rethrow an ArgumentException that carries only the original message.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataAccess.Tables;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using MelsaNix.Source_Files;
using MelsaNix.Models;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Identity;


namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Disposing this repository also disposes the IDBSelector it was given, so the selector must
    /// not be shared with code that outlives this object.
    /// </summary>
    public class GroupHeaderRepository: IGroupHeaderRepository, IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null; any method called after Dispose fails on
        /// the first query.
        /// </summary>
        private IDBSelector _context;
        /// <summary>
        /// Supplies a raw DbContext for the selected database, used here for the transaction in
        /// RemoveMenuItem and for the raw SQL search sets.
        /// </summary>
        private readonly IDbContextFactory _contextFactory;
        /// <summary>
        /// Used to write an information log entry after each group is added, updated or removed.
        /// </summary>
        private readonly IUtilitiesRepository utilitiesRepository;

        public GroupHeaderRepository(IDBSelector _context, IUtilitiesRepository _utilitiesRepository, IDbContextFactory contextFactory)
        {
            this._context = _context;
            this.utilitiesRepository = _utilitiesRepository;
            this._contextFactory= contextFactory;
        }



        /// <summary>
        /// Groups come from both tblGroupNames and tblMasterGroupNames. Only active ones are
        /// listed. The value of groupname picks one of three shapes: "software" adds image counts,
        /// "activitylogs" adds one entry per log source, and any other value is a plain list. When
        /// systemname matches groups linked to that system, the plain list leaves those groups out.
        /// </summary>
        public async Task<IEnumerable<GroupItem>> GetGroupItems(string groupname, string systemname)
        {
            try
            {
                // listOfGroupitems holds every item found; groupItemsForSystem holds the copy that
                // is returned when the system has linked groups.
                var listOfGroupitems = new List<GroupItem>();
                var groupItemsForSystem=new List<GroupItem>();
                var selectedgroupHeaderValues = new List<tblGroupSystems>();
                // A null systemname skips the lookup, so selectedgroupHeaderValues stays empty and
                // the full list is returned at the end.
                if (systemname != null)
                {
                    // Joins group-system links to systems on system_id and keeps the links whose
                    // system dnsname equals systemname; only the two ids are loaded.
                    selectedgroupHeaderValues = await (from s in _context.Query<tblGroupSystems>(Global.SelectedDatabase)
                                                   join c in _context.Query<tblsystems>(Global.SelectedDatabase)
                                                 on s.system_id equals c.system_id
                                                   where c.dnsname== systemname
                                                   select new tblGroupSystems
                                                   {
                                                       group_id = s.group_id,
                                                       system_id = s.system_id,
                                                   }).ToListAsync();
                }

                if(groupname=="software")
                {
                    // Counted synchronously over every image, whatever its category; the result is
                    // used only for the "All Images" entry.
                    int allimagescount= _context.Query<tblSoftwareImages>(Global.SelectedDatabase).Count();

                    // Counts images per category with an inner join, so images whose
                    // image_category_id has no category row are not counted; grouping on both name
                    // and id keeps two categories with the same name apart.
                    var imagecount = await (from h in _context.Query<tblSoftwareImages>(Global.SelectedDatabase)
                                                  join p in _context.Query<tblSoftwareImageCategory>(Global.SelectedDatabase)
                                          on h.image_category_id equals p.image_category_id
                                                  select new { h.image_category_id, p.image_category_name })
                                            .GroupBy(q => new { q.image_category_name, q.image_category_id })
                                            .Select(result => new SoftwareImagescount
                                            {
                                                imagecount = result.Count(),
                                                imagecategoryname = result.Key.image_category_name,
                                            }).ToListAsync();

                    // Union merges active groups from both tables for the menu whose name equals
                    // groupname, and drops items whose three projected fields are all equal.
                    var menuDetails= await (from gn in _context.Query<tblGroupNames>(Global.SelectedDatabase)
                                            join mn in _context.Query<tblMenuNames>(Global.SelectedDatabase) 
                                            on gn.menu_id equals mn.menu_id
                                            where mn.menu_name == groupname && gn.is_active == true
                                            select new GroupItem
                                            {
                                                GroupItemId = gn.group_id,
                                                GroupItemName = gn.group_name,
                                                GroupId = mn.menu_id
                                            }
                                         ).Union
                                       (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) 
                                        join mn in _context.Query<tblMenuNames>(Global.SelectedDatabase) 
                                        on mgn.menu_id equals mn.menu_id
                                        where mn.menu_name == groupname && mgn.is_active == true
                                        select new GroupItem
                                        {
                                            GroupItemId = mgn.group_id,
                                            GroupItemName = mgn.group_name,
                                            GroupId = mgn.menu_id
                                        }).ToListAsync();

                    // Matches each category count to a group item by exact name. Example: counts
                    // Linux=3 and Windows=5 with items Linux, All Images and Windows give Linux 3,
                    // Windows 5 and All Images the total. Items with no matching category keep
                    // their default count, and when no category has images the loop never runs, so
                    // All Images is not set either.
                    foreach (var ims in imagecount)
                    {
                        foreach (var imd in menuDetails)
                        {
                            if (imd.GroupItemName == ims.imagecategoryname)
                            {
                                imd.imagecount = ims.imagecount;
                            }
                            else if(imd.GroupItemName == "All Images")
                            {
                                imd.imagecount = allimagescount;
                            }
                        }
                    }

                    // The system filter is not applied here: both variables refer to the same
                    // list.
                    listOfGroupitems = menuDetails;
                    groupItemsForSystem = listOfGroupitems;

                }
                else if (groupname != "activitylogs")
                {
                    // Same union as the software branch, plus Show_chart: it comes from
                    // tblGroupNames, and master groups always get false.
                    var countvalue = await (from ghv in _context.Query<tblGroupNames>(Global.SelectedDatabase)
                                            join gh in _context.Query<tblMenuNames>(Global.SelectedDatabase)
                                            on ghv.menu_id equals gh.menu_id
                                            where gh.menu_name == groupname && ghv.is_active == true
                                            select new GroupItem
                                            {
                                                GroupItemId = ghv.group_id,
                                                GroupItemName = ghv.group_name,
                                                GroupId = gh.menu_id,
                                                Show_chart = ghv.show_chart
                                            }).Union(from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) 
                                                     join gh in _context.Query<tblMenuNames>(Global.SelectedDatabase) 
                                                     on mgn.menu_id equals gh.menu_id
                                                     where gh.menu_name == groupname && mgn.is_active == true
                                                     select new GroupItem
                                                     {
                                                         GroupItemId = mgn.group_id,
                                                         GroupItemName = mgn.group_name,
                                                         GroupId = mgn.menu_id,
                                                         Show_chart = false
                                                     }).ToListAsync();

                    listOfGroupitems = countvalue;

                    // Drops groups linked to the system. Example: linked group_ids {5} and items
                    // with ids {4, 5, 6} leave {4, 6}. The match is done in memory once per item.
                    groupItemsForSystem = listOfGroupitems
                    .Where(a => !selectedgroupHeaderValues.Any(b => b.group_id == a.GroupItemId)).ToList();
                }
                else
                {
                    // Distinct log sources are loaded synchronously; each becomes one extra entry
                    // below.
                    var listOfDistinctNames = _context.Query<tblActivityLog>(Global.SelectedDatabase)
                        .Select(l => l.source)
                        .Distinct().ToList();

                    // menuDetails[0] needs at least one tblMenuNames row named groupname; with
                    // none, indexing throws and the catch rethrows it as an ArgumentException.
                    var menuDetails = await _context.Query<tblMenuNames>(Global.SelectedDatabase).Where(a => a.menu_name == groupname).ToListAsync();
                    // A synthetic entry with id 0 and an empty Querystring stands for all logs.
                    GroupItem gitem = new GroupItem();
                    gitem.GroupItemId = 0;
                    gitem.GroupItemName = "All Logs";
                    gitem.GroupId = menuDetails[0].menu_id;
                    gitem.Querystring = string.Empty;

                    // Only tblGroupNames is read here, not the master table, and each item keeps
                    // its query_string.
                    var countvalue = await (from ghv in _context.Query<tblGroupNames>(Global.SelectedDatabase)
                                            join gh in _context.Query<tblMenuNames>(Global.SelectedDatabase)
                                            on ghv.menu_id equals gh.menu_id
                                            where gh.menu_name == groupname && ghv.is_active == true
                                            select new GroupItem
                                            {
                                                GroupItemId = ghv.group_id,
                                                GroupItemName = ghv.group_name,
                                                GroupId = gh.menu_id,
                                                Querystring = ghv.query_string
                                            }).ToListAsync();

                    listOfGroupitems = countvalue;
                    // Resulting order: stored groups, then All Logs, then one entry per source.
                    listOfGroupitems.Add(gitem);
                    // Source entries get ids 1 to N by position in the distinct list, not
                    // group_ids. Example: sources api and ui become ids 1 and 2.
                    for (int i = 1; i <= listOfDistinctNames.Count; i++)
                    {
                        GroupItem itemvalue = new GroupItem { GroupItemId = i, GroupItemName = listOfDistinctNames[i - 1], GroupId = menuDetails[0].menu_id };
                        listOfGroupitems.Add(itemvalue);
                    }
                    groupItemsForSystem = listOfGroupitems;
                }
                
                // The filtered list is returned only when systemname matched at least one link; in
                // the software and log branches both variables hold the same list anyway.
                return selectedgroupHeaderValues.Count > 0 ? groupItemsForSystem : listOfGroupitems;
            }
            catch (Exception ex)
            {
                // Only the message survives; the original exception type and stack trace are not
                // passed on.
                throw new ArgumentException(ex.Message);
            }
        }


        /// <summary>
        /// Creates the group menuname under the menu named headername, or reactivates an inactive
        /// group of that name, and returns its group_id. Names are compared ignoring case and
        /// surrounding spaces, and an active duplicate in either table is rejected.
        /// </summary>
        public async Task<int> AddMenuItem(string headername, string? menuname,string username)
        {
            try
            {
                // headername must equal a menu_name exactly; otherwise the method ends at the
                // "Invalid ... name" error below.
                var existingGroupHeader = await _context.Query<tblMenuNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.menu_name == headername);

                if (existingGroupHeader != null)
                {
                    // A null, blank or literal "undefined" name is rejected before any group
                    // lookup.
                    if (menuname != null)
                    {
                        if (menuname.Trim() == "undefined" || menuname.Trim() == string.Empty)
                        {
                            throw new ArgumentException("Enter group name");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Enter group name");
                    }

                    // Looks for a same-named group under this menu regardless of is_active, first
                    // in tblGroupNames and then in the master table; any match means no new row is
                    // created.
                    tblGroupNames? groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.menu_id == existingGroupHeader.menu_id &&
                      a.group_name.ToLower().Trim() == menuname.ToLower().Trim());

                    if(groupHeaderValue == null)
                    {
                        groupHeaderValue = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) 
                                                  where mgn.menu_id == existingGroupHeader.menu_id
                                                  && mgn.group_name.ToLower().Trim() == menuname.ToLower().Trim()
                                                  select new tblGroupNames
                                                  {
                                                      group_id = mgn.group_id,
                                                      group_name = mgn.group_name,
                                                      menu_id = mgn.menu_id,
                                                      owner = mgn.owner,
                                                      date_created = mgn.date_created,
                                                      user_modified = mgn.user_modified,
                                                      date_modified = mgn.date_modified,
                                                      is_active = mgn.is_active
                                                  }).FirstOrDefaultAsync();
                    }

                    // No match in either table, so a new active row is built.
                    if (groupHeaderValue == null)
                    {
                        // One timestamp is used for both date_created and date_modified so the two
                        // are equal on a new row.
                        DateTime c = DateTime.Now;

                        tblGroupNames objGroupHeaderValue = new tblGroupNames();
                        objGroupHeaderValue.group_name = menuname.Trim();
                        objGroupHeaderValue.menu_id = existingGroupHeader.menu_id;
                        objGroupHeaderValue.owner = username;
                        objGroupHeaderValue.date_created = c;
                        objGroupHeaderValue.user_modified = username;
                        objGroupHeaderValue.date_modified = c;
                        objGroupHeaderValue.is_active = true;

                        // The row is saved before the category step; the group_id returned at the
                        // end is read from this object after the save.
                        _context.Add<tblGroupNames>(Global.SelectedDatabase, objGroupHeaderValue);
                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                        // Re-reads the new row by exact trimmed name under menu 2. It runs for
                        // every menu but is used only for menu 2, and SingleOrDefault throws if
                        // two rows match.
                        var groupnameDetails = await _context.Query<tblGroupNames>(Global.SelectedDatabase).SingleOrDefaultAsync(a => a.group_name == menuname.Trim() && a.menu_id == 2);

                        // Groups of menu 2 get a software image category whose image_category_id
                        // equals the group_id; RemoveMenuItem relies on this to find a group's
                        // images and category.
                        if(existingGroupHeader.menu_id == 2)
                        {
                            

                            // Removes all whitespace and lowercases. Example: " Web Servers "
                            // becomes "webservers".
                            string str = Regex.Replace(menuname.Trim(), @"\s+", "").ToLower();
                            // The braces that follow are a plain block, not an object initializer;
                            // the assignments act on the object just created.
                            tblSoftwareImageCategory imagecategory = new tblSoftwareImageCategory();
                            {
                                imagecategory.image_category_id = groupnameDetails.group_id;
                                imagecategory.image_category_string = str;
                                imagecategory.image_category_name = menuname.Trim();

                            };

                            _context.Add<tblSoftwareImageCategory>(Global.SelectedDatabase,imagecategory);
                            await _context.SaveChangesAsync(Global.SelectedDatabase);
                        }

                        // Logged only after both saves succeed.
                        await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Groups", "Added new Group: " + objGroupHeaderValue.group_name, "Group", username);

                        return objGroupHeaderValue.group_id;

                    }
                    else
                    {
                        // A name match exists, so the method now looks for an inactive match to
                        // revive, first in tblGroupNames and then in the master table.
                        groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.menu_id == existingGroupHeader.menu_id &&
                                       a.group_name.ToLower().Trim() == menuname.ToLower().Trim() && a.is_active == false);

                        if (groupHeaderValue == null)
                        {
                            groupHeaderValue = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase)
                                                      where mgn.menu_id == existingGroupHeader.menu_id
                                                       && mgn.group_name.ToLower().Trim() == menuname.ToLower().Trim() && mgn.is_active == false
                                                      select new tblGroupNames
                                                      {
                                                          group_id = mgn.group_id,
                                                          group_name = mgn.group_name,
                                                          menu_id = mgn.menu_id,
                                                          owner = mgn.owner,
                                                          date_created = mgn.date_created,
                                                          user_modified = mgn.user_modified,
                                                          date_modified = mgn.date_modified,
                                                          is_active = mgn.is_active,
                                                          query_string = mgn.query_string
                                                      }).FirstOrDefaultAsync();
                        }

                        // All matches are active, so the name is already taken.
                        if (groupHeaderValue == null)
                        {
                            throw new ArgumentException(menuname + " group is already exists");
                        }
                        // UpdateGroup writes the change to the master row when the group exists
                        // only in tblGroupNames' master table.
                        groupHeaderValue.is_active = true;
                        await UpdateGroup(groupHeaderValue);

                        // Unlike the lookup for a new group, this compares ignoring case and
                        // spaces, and it may find nothing for a master-only group; the category
                        // then takes the revived group's id.
                        var groupnameDetails = await _context.Query<tblGroupNames>(Global.SelectedDatabase).SingleOrDefaultAsync(a => a.group_name.ToLower().Trim() == menuname.ToLower().Trim() && a.menu_id == 2);

                        if (existingGroupHeader.menu_id == 2)
                        {


                            string str = Regex.Replace(menuname.Trim(), @"\s+", "").ToLower();
                            tblSoftwareImageCategory imagecategory = new tblSoftwareImageCategory();
                            {
                                imagecategory.image_category_id = groupnameDetails?.group_id ?? groupHeaderValue.group_id;
                                imagecategory.image_category_string = str;
                                imagecategory.image_category_name = menuname.Trim();

                            };

                            // Not saved here: the save below commits the reactivation and the new
                            // category together.
                            _context.Add<tblSoftwareImageCategory>(Global.SelectedDatabase, imagecategory);
                        }

                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                        await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Groups", "Updated Group: " + groupHeaderValue.group_name, "Group", username);

                        return groupHeaderValue.group_id;
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid " + headername + " name");
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }


        /// <summary>
        /// Returns the group with this group_id from tblGroupNames, else from the master table,
        /// else null. A master result is a new object with query_string left at its default.
        /// </summary>
        public async Task<tblGroupNames> GetMenuNameById(int menuid)
        {
            try
            {

                tblGroupNames? groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_id == menuid);

                if (groupHeaderValue == null)
                {
                    groupHeaderValue = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase)
                                              where mgn.group_id == menuid
                                              select new tblGroupNames
                                              {
                                                  group_id = mgn.group_id,
                                                  group_name = mgn.group_name,
                                                  menu_id = mgn.menu_id,
                                                  owner = mgn.owner,
                                                  date_created = mgn.date_created,
                                                  user_modified = mgn.user_modified,
                                                  date_modified = mgn.date_modified,
                                                  is_active = mgn.is_active
                                              }).FirstOrDefaultAsync();
                }


                return groupHeaderValue;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Finds a group by exact, case-sensitive name in any menu and returns the first match,
        /// trying tblGroupNames before the master table; null when neither has it.
        /// </summary>
        public async Task<tblGroupNames> GetIdByMenuname(string menuname)
        {
            try
            {
                tblGroupNames? groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_name == menuname);

                if (groupHeaderValue == null)
                {
                    groupHeaderValue = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) where mgn.group_name == menuname
                                              select new tblGroupNames
                                              {
                                                  group_id = mgn.group_id,
                                                  group_name = mgn.group_name,
                                                  menu_id = mgn.menu_id,
                                                  owner = mgn.owner,
                                                  date_created = mgn.date_created,
                                                  user_modified = mgn.user_modified,
                                                  date_modified = mgn.date_modified,
                                                  is_active = mgn.is_active
                                              }).FirstOrDefaultAsync();
                }

                return groupHeaderValue;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the menu_id of the group with this group_id, searching both tables. When neither
        /// has it, reading menu_id fails and the catch rethrows that as an ArgumentException.
        /// </summary>
        public async Task<int> GetGroupHeaderIdByMenuId(int menuid)
        {
            try
            {
                tblGroupNames? groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_id == menuid);

                if (groupHeaderValue == null)
                {
                    groupHeaderValue = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) where mgn.group_id == menuid
                                              select new tblGroupNames
                                              {
                                                  group_id = mgn.group_id,
                                                  group_name = mgn.group_name,
                                                  menu_id = mgn.menu_id,
                                                  owner = mgn.owner,
                                                  date_created = mgn.date_created,
                                                  user_modified = mgn.user_modified,
                                                  date_modified = mgn.date_modified,
                                                  is_active = mgn.is_active
                                              }).FirstOrDefaultAsync();
                }

                return groupHeaderValue.menu_id;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Same per-category image count as the software branch of GetGroupItems, returned on its
        /// own.
        /// </summary>
        public async Task<List<SoftwareImagescount>> GetSoftwareImagesCount()
        {
            try
            {
                var imagecount = await (from h in _context.Query<tblSoftwareImages>(Global.SelectedDatabase)
                                        join p in _context.Query<tblSoftwareImageCategory>(Global.SelectedDatabase)
                                       on h.image_category_id equals p.image_category_id
                                        select new { h.image_category_id, p.image_category_name })
                                  .GroupBy(q => new { q.image_category_name, q.image_category_id })
                                  .Select(result => new SoftwareImagescount
                                  {
                                      imagecount = result.Count(),
                                      imagecategoryname = result.Key.image_category_name,
                                  }).ToListAsync();

                return imagecount;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the user's events that are completed but not yet viewed.
        /// </summary>
        public async Task<List<Events>> GeteventTrackingdetails(string user_id)
        {
            try
            {
                List<Events> eventDetails = await _context.Query<Events>(Global.SelectedDatabase).Where(a=>a.user_id==user_id && a.is_completed == true && a.is_viewed==false).ToListAsync();
                return eventDetails;

            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// With action_type "action", deletes the user's events for this system and profile and
        /// ignores event_id; any other value deletes by event_id alone and ignores the other
        /// filters.
        /// </summary>
        public async Task<List<Events>> RemoveEvents(int event_id, int system_id, string action_type, string user_id, string profile_name)
        {
            List<Events> allEvents = new List<Events>();

            try
            {
                if (action_type == "action")
                {
                    List<Events> eventDetails = await _context.Query<Events>(Global.SelectedDatabase).Where(a => a.system_id == system_id && a.profile_name == profile_name && a.user_id == user_id).ToListAsync();

                    if (eventDetails.Any())
                    {
                        _context.RemoveRange<Events>(Global.SelectedDatabase, eventDetails);
                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                    }

                }
                else
                {
                    List<Events> remeventDetails = await _context.Query<Events>(Global.SelectedDatabase).Where(a => a.event_id == event_id).ToListAsync();

                    if (remeventDetails.Any())
                    {
                        _context.RemoveRange<Events>(Global.SelectedDatabase, remeventDetails);
                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                    }
                }

                // Returns every remaining event in the table, for all users, not only the
                // caller's.
                allEvents = await _context.Query<Events>(Global.SelectedDatabase).ToListAsync();
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }

            return allEvents;

        }

        /// <summary>
        /// Deletes the user's completed events whether viewed or not. It returns true on success; a
        /// failure throws, so false is never returned.
        /// </summary>
        public async Task<bool> RemoveAllEvents(string user_id)
        {
            bool allEvents = false;

            try
            {

                List<Events> eventDetails = await _context.Query<Events>(Global.SelectedDatabase).Where(a => a.user_id == user_id && a.is_completed == true).ToListAsync();

                if (eventDetails.Any())
                {
                    _context.RemoveRange<Events>(Global.SelectedDatabase, eventDetails);
                    await _context.SaveChangesAsync(Global.SelectedDatabase);

                }

                allEvents = true;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }

            return allEvents;

        }


        /// <summary>
        /// Returns the password field of the first authentication row linked to the system's
        /// credentials, as stored. With no linked row, reading the field fails and the catch
        /// rethrows it as an ArgumentException.
        /// </summary>
        public async Task<string> Getpassword(int system_id)
        {
            try
            {
                var authentication = await (from c in _context.Query<tblSystemCredentials>(Global.SelectedDatabase)
                                           join g in _context.Query<tblDashAuthentication>(Global.SelectedDatabase) on c.authentication_id equals g.authentication_id
                                           where c.system_id == system_id
                                           select g).FirstOrDefaultAsync();

                return authentication.password;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }

        }


        /// <summary>
        /// Renames the group with id menuid to menuname under the menu named headername, rejecting
        /// a name that an active group in either table already uses.
        /// </summary>
        public async Task<bool> UpdateMenuNameById(int menuid, string menuname, string headername, string username)
        {
            bool isUpdated = false;
            try
            {
                // A null, blank or literal "undefined" name is rejected before anything is read.
                if (menuname != null)
                {
                    if (menuname.Trim() == "undefined" || menuname.Trim() == string.Empty)
                    {
                        throw new ArgumentException("Enter group name");
                    }
                }
                else
                {
                    throw new ArgumentException("Enter group name");
                }


                // An unknown headername leaves this null, and the next query then fails and is
                // rethrown as an ArgumentException.
                var existingGroupHeader = await _context.Query<tblMenuNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.menu_name == headername);

                var headerValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(a => a.menu_id == existingGroupHeader.menu_id).ToListAsync();

                // For each same-named group: if it is inactive, the group with id menuid is
                // reactivated, not the matched one; if it is active, the rename is refused.
                // Renaming a group to its own current name therefore fails as well.
                foreach(tblGroupNames gnv in headerValue)
                {
                    if (menuname.ToLower().Trim() == gnv.group_name.ToLower().Trim())
                    {
                        if (!gnv.is_active)
                        {
                            var groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_id == menuid);

                            if (groupHeaderValue != null)
                            {
                                groupHeaderValue.is_active = true;
                                _context.Update<tblGroupNames>(Global.SelectedDatabase, groupHeaderValue);
                                await _context.SaveChangesAsync(Global.SelectedDatabase);

                                isUpdated = true;
                            }
                        }
                        else
                        {
                            throw new ArgumentException(menuname + " group is already exists");
                        }
                    }
                }


                // The same duplicate check against the master table; a reactivation still targets
                // the tblGroupNames row with id menuid.
                headerValue = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) where mgn.menu_id == existingGroupHeader.menu_id
                                     select new tblGroupNames
                                     {
                                         group_id = mgn.group_id,
                                         group_name = mgn.group_name,
                                         menu_id = mgn.menu_id,
                                         owner = mgn.owner,
                                         date_created = mgn.date_created,
                                         user_modified = mgn.user_modified,
                                         date_modified = mgn.date_modified,
                                         is_active = mgn.is_active
                                     }).ToListAsync();

                foreach (tblGroupNames mgnv in headerValue)
                {
                    if (mgnv.group_name.ToLower().Trim() == menuname.ToLower().Trim())
                    {
                        if (!mgnv.is_active)
                        {
                            var groupHeaderValue = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_id == menuid);

                            if (groupHeaderValue != null)
                            {
                                groupHeaderValue.is_active = true;
                                _context.Update<tblGroupNames>(Global.SelectedDatabase, groupHeaderValue);
                                await _context.SaveChangesAsync(Global.SelectedDatabase);

                                isUpdated = true;
                            }
                        }
                        else
                        {
                            throw new ArgumentException(menuname + " group is already exists");
                        }
                    }
                }

                // True for any non-empty headername, so only an empty string skips the rename
                // step.
                if (headername.Any())
                {

                    // Only tblGroupNames rows are renamed; for a master-only id nothing is found
                    // here, and the result depends on the earlier loops alone.
                    var groupHeaderValueDetails = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_id == menuid);

                    if (groupHeaderValueDetails != null)
                    {
                        // Renaming also marks the group active.
                        groupHeaderValueDetails.group_name = menuname.Trim();
                        DateTime c = DateTime.Now;
                        groupHeaderValueDetails.user_modified = username;
                        groupHeaderValueDetails.date_modified = c;
                        groupHeaderValueDetails.is_active = true;
                        _context.Update<tblGroupNames>(Global.SelectedDatabase, groupHeaderValueDetails);

                        await _context.SaveChangesAsync(Global.SelectedDatabase);

                        isUpdated = true;
                    }

                }


                // False when no tblGroupNames row has id menuid and no reactivation happened.
                return isUpdated;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Deactivates or deletes a group inside a transaction opened on the factory's DbContext.
        /// Menu 4 groups are only deactivated; menu 2 groups are deactivated and their images and
        /// category deleted; other groups have their tblGroupNames row deleted.
        /// </summary>
        public async Task<bool> RemoveMenuItem(int menuid, string username)
        {
            var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);
            using var transaction = dbcontext.Database.BeginTransaction();
            // Set after a rollback so the finally block does not also try to commit.
            bool rolledBack = false;
            
            try
            {
                // Both tables are searched, and the master projection keeps query_string so
                // UpdateGroup can clear it.
                tblGroupNames? groupheader_value_Details = await _context.Query<tblGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(a => a.group_id == menuid);

                if (groupheader_value_Details == null)
                {
                    groupheader_value_Details = await (from mgn in _context.Query<tblMasterGroupNames>(Global.SelectedDatabase) where mgn.group_id == menuid
                                                       select new tblGroupNames
                                                       {
                                                           group_id = mgn.group_id,
                                                           group_name = mgn.group_name,
                                                           menu_id = mgn.menu_id,
                                                           owner = mgn.owner,
                                                           date_created = mgn.date_created,
                                                           user_modified = mgn.user_modified,
                                                           date_modified = mgn.date_modified,
                                                           is_active = mgn.is_active,
                                                           query_string = mgn.query_string
                                                       }).FirstOrDefaultAsync();
                }

                // Menu 4 groups keep their row: they are marked inactive and their query_string is
                // emptied.
                if (groupheader_value_Details != null && groupheader_value_Details.menu_id == 4)
                {
                    DateTime c = DateTime.Now;

                    groupheader_value_Details.user_modified = username;
                    groupheader_value_Details.date_modified = c;
                    groupheader_value_Details.is_active = false;
                    groupheader_value_Details.query_string = string.Empty;

                    await UpdateGroup(groupheader_value_Details);
                    await _context.SaveChangesAsync(Global.SelectedDatabase);

                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Groups", "Removed Group: " + groupheader_value_Details.group_name, "Group", username);

                    return true;
                }

                // For menu 2 the group id doubles as image_category_id, so it selects the group's
                // images and its category row for deletion.
                if (groupheader_value_Details != null && groupheader_value_Details.menu_id == 2)
                {
                    var softwareDetails = await _context.Query<tblSoftwareImages>(Global.SelectedDatabase).Where(p => p.image_category_id == menuid).ToListAsync();

                    var imagecategoryDetails = await _context.Query<tblSoftwareImageCategory>(Global.SelectedDatabase).Where(p => p.image_category_id == menuid).ToListAsync();

                    DateTime d = DateTime.Now;
                    groupheader_value_Details.user_modified = username;
                    groupheader_value_Details.date_modified = d;
                    groupheader_value_Details.is_active = false;
                    groupheader_value_Details.query_string = string.Empty;

                    // The deactivation and both deletions are committed by the single save that
                    // follows.
                    await UpdateGroup(groupheader_value_Details);

                    _context.RemoveRange<tblSoftwareImages>(Global.SelectedDatabase, softwareDetails);
                    _context.RemoveRange<tblSoftwareImageCategory>(Global.SelectedDatabase, imagecategoryDetails);
                    await _context.SaveChangesAsync(Global.SelectedDatabase);

                    await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Groups", "Removed Group: " + groupheader_value_Details.group_name, "Group", username);

                    return true;
                }

                // Loaded so the group's own row is deleted. A group only in tblMasterGroupNames
                // yields no rows here, and its master row is marked inactive.
                var entityData = await _context.Query<tblGroupNames>(Global.SelectedDatabase).Where(p => p.group_id == menuid).ToListAsync();

                // When the group is in neither table, this object is null, the next assignment
                // fails, and the catch rolls back and rethrows.
                DateTime e = DateTime.Now;
                groupheader_value_Details.user_modified = username;
                groupheader_value_Details.date_modified = e;
                groupheader_value_Details.is_active = false;

                await UpdateGroup(groupheader_value_Details);
                _context.RemoveRange<tblGroupNames>(Global.SelectedDatabase, entityData);

                await _context.SaveChangesAsync(Global.SelectedDatabase);

                await utilitiesRepository.AddLogs(LogSeverity.Information, "User Interface", "Groups", "Removed Group: " + groupheader_value_Details.group_name, "Group", username);

                return true;
            }
            catch (Exception ex)
            {
                
                // Rolls back, then rethrows as an ArgumentException with the original message.
                transaction.Rollback();
                rolledBack = true;
                throw new ArgumentException(ex.Message);
            }
            finally
            {
                if (!rolledBack)
                {
                    // Also runs after the early returns above, so every successful path commits.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Runs the database function get_searchedcontent. FromSqlRaw sends the {0} value as a
        /// parameter, not as inserted text. No catch here, so errors pass through unchanged.
        /// </summary>
        public async Task<List<AdContent>> GetUserInfoforSearch(string search)
        {
            var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);

            string query = "select * from get_searchedcontent({0})";

            var searchDetails = await dbcontext.Set<AdContent>().FromSqlRaw(query, search).ToListAsync();

            // Case-sensitive substring test, so any search containing "all" or "log", such as
            // "catalog", adds a synthetic All Logs result at the end.
            if (search.Contains("all") || search.Contains("log"))
            {
                AdContent obj = new AdContent();
                obj.id = 0;
                obj.value = "All Logs";
                obj.type = "logs";
                obj.selectedobject = "All Logs";
                searchDetails.Add(obj);
            }
            return searchDetails;
        }

        /// <summary>
        /// Runs get_searchedcontent_count_globalsearch with search passed as a parameter and
        /// returns its rows as they come, without a catch.
        /// </summary>
        public async Task<List<Mastersearchcount>> GetGlobalResultforSearch(string search)
        {
            var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);

            string query = "select * from get_searchedcontent_count_globalsearch({0})";

            var searchDetails = await dbcontext.Set<Mastersearchcount>().FromSqlRaw(query, search).ToListAsync();

            return searchDetails;
        }

        /// <summary>
        /// Marks a group's changes for the next save. A group found only in tblMasterGroupNames is
        /// a new object built from the master row that no context tracks, so its changes go to
        /// that row.
        /// </summary>
        private async Task UpdateGroup(tblGroupNames group)
        {
            // A group with a tblGroupNames row leaves masterGroup null and goes to Update;
            // otherwise the master row with the same id is loaded. When neither table has the id,
            // the object also goes to Update.
            var masterGroup = await _context.Query<tblGroupNames>(Global.SelectedDatabase).AnyAsync(a => a.group_id == group.group_id) ? null
                : await _context.Query<tblMasterGroupNames>(Global.SelectedDatabase).FirstOrDefaultAsync(mgn => mgn.group_id == group.group_id);
            if (masterGroup == null)
            {
                _context.Update<tblGroupNames>(Global.SelectedDatabase, group);
                return;
            }
            // Only these four fields are copied to the master row, so a changed group_name is not
            // written to it; the caller's save commits the change.
            masterGroup.user_modified = group.user_modified;
            masterGroup.date_modified = group.date_modified;
            masterGroup.is_active = group.is_active;
            masterGroup.query_string = group.query_string;
        }

        /// <summary>
        /// Standard dispose pattern: releases the selector and skips finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Setting the field to null makes a second Dispose call do nothing.
            if (disposing && _context != null)
            {
                _context.Dispose();
                this._context = null;
            }
        }

    }
}
