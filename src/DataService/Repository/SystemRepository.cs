/*
 * Reads and changes system (target) records: it lists targets through a database function, reads
 * inventory rows with divider rows inserted, stores label JSON on a system or software image,
 * removes a system or one of its group memberships, adds a group membership and looks systems up
 * by DNS name. There are two data paths. The factory's DbContext runs the raw SQL functions and
 * opens transactions, while the IDBSelector runs the Query, Add, Remove and SaveChanges calls.
 * Every call is keyed by Global.SelectedDatabase, so each method works against whichever database
 * is selected when it runs. Every method except the tag update rethrows failures as
 * ArgumentException carrying only the original message.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;

using MelsaNix.Source_Files;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public class SystemRepository : ISystemRepository, IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null after disposing it, which makes a second
        /// Dispose call do nothing.
        /// </summary>
        private IDBSelector _context;
        /// <summary>
        /// Source of the raw DbContext for the selected database; used for FromSqlRaw queries and
        /// for BeginTransaction.
        /// </summary>
        private readonly IDbContextFactory _contextFactory;
        public SystemRepository(IDBSelector _context, IDbContextFactory contextFactory)
        {
            this._context = _context;
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// Returns the rows of the get_targets database function for a menu, optionally filtered by
        /// name.
        /// </summary>
        public async Task<IEnumerable<Systems>> GetAllTargets(int? menuid, bool isfiltering, string filtername)
        {
            try
            {
                var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);
                // Menu 1 and "no menu" are both sent as 0, so get_targets receives 0 for them; for
                // example, menuid null becomes 0, while menuid 5 is passed as 5.
                if (menuid == 1 || menuid == null)
                {
                    menuid = 0;
                }

                // For "mssql" the filter flag goes to the function as 1 or 0; every other database
                // gets the bool itself.
                var intfilter=isfiltering == true ? 1 : 0;

                string query = "select * from get_targets({0},{1},{2})";

                // FromSqlRaw turns the {0},{1},{2} placeholders into parameters, so the arguments
                // are not spliced into the SQL text; a null filter name is sent as an empty
                // string.
                List<Systems> tblresult = await dbcontext.Set<Systems>().FromSqlRaw(query, menuid, Global.SelectedDatabase == "mssql" ? (object)intfilter : isfiltering, filtername ?? string.Empty).ToListAsync();

                return tblresult;

            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns inventory rows for a name, newest first, with a blank divider row inserted
        /// before each row that starts a new instance under the same header as the row before it.
        /// </summary>
        public async Task<IEnumerable<tblinventory>> GetSystemInventory(string inventoryname)
        {
            try
            {
                // -1 marks "no row seen yet", so the first row only seeds instanceId and header
                // and never gets a divider before it.
                int instanceId = -1;
                string header = string.Empty;
                var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);

                List<tblinventory> tblinventories = new List<tblinventory>();

                string query = "select * from get_inventry({0})";

                 // Rows are ordered by date_updated descending before the grouping loop runs, so
                 // dividers depend on this order.
                 List<tblinventory> tblresult = await dbcontext.Set<tblinventory>().FromSqlRaw(query, inventoryname ?? string.Empty).OrderByDescending (x=>x.date_updated).ToListAsync();

                // Example: rows (instance 7, "CPU"), (7, "CPU"), (9, "CPU"), (9, "Disk"). Row one
                // only seeds the trackers. Row two matches, so it is copied as is. Row three
                // changes instance but keeps the header, so a divider goes in first. Row four
                // changes header, so no divider is added. If the instance and the header both
                // change, no divider is added either.
                for (int i = 0; i < tblresult.Count; i++)
                {
                    if (instanceId == -1)
                    {
                        instanceId = tblresult[i].instance_id;
                        header = tblresult[i].header;
                    }


                    if (instanceId != tblresult[i].instance_id && header == tblresult[i].header)
                    {
                        // The divider carries zero ids, an empty key and value, the current time
                        // and the user "admin"; only its header ties it to the rows that follow.
                        tblinventory divider = new tblinventory()
                        {
                            inventory_id = 0,
                            system_id = 0,
                            instance_id = 0,
                            header = tblresult[i].header,
                            key = "",
                            value = "",
                            date_updated = DateTime.Now,
                            user_modified = "admin"
                        };
                       

                        tblinventories.Add(divider);

                        tblinventories.Add(tblresult[i]);


                        // In both branches the current row becomes the reference for the next
                        // comparison, so each row is compared only with its direct predecessor.
                        instanceId = tblresult[i].instance_id;
                        header = tblresult[i].header;
                       
                    }
                    else
                    {
                       
                        tblinventories.Add(tblresult[i]);
                        instanceId = tblresult[i].instance_id;
                        header = tblresult[i].header;

                    }
                }

                return tblinventories;

            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Writes label JSON to one record and returns true. The record is a system for
        /// "allsystems" and for any unknown category, or a software image for "software". No path
        /// returns false: each branch either sets the result to true or throws.
        /// </summary>
        public async Task<bool> UpdateTagInformation(int targetid, int imageid, string category, string jtagsinformation)
        {
            bool result = false;
            switch (category)
            {
                case "allsystems":
                    tblsystems? targetExists = _context.Query<tblsystems>(Global.SelectedDatabase).FirstOrDefault(b => b.system_id == targetid);
                    if (targetExists != null)
                    {
                        // An empty string clears the labels by storing null; any other value,
                        // including null, is stored as given.
                        targetExists.labels = jtagsinformation == "" ? null : jtagsinformation;
                        _context.SaveChanges(Global.SelectedDatabase);
                    }

                    // Re-reads the row by id after the save; finding none means the id does not
                    // exist, and that is reported as an ArgumentException.
                    List<tblsystems> taglist = await _context.Query<tblsystems>(Global.SelectedDatabase).Where(b => targetid==b.system_id).
                        Select(b => new tblsystems
                        {
                            system_id = b.system_id,
                            labels = b.labels,

                        }).ToListAsync();
                    if (taglist.Any())
                    {
                        result = true;
                    }
                    else
                    {
                        throw new System.ArgumentException("Invalid TargetId " + targetid.ToString() + " found");
                    }
                    break;
                case "software":
                    // The software branch looks the record up by imageid; targetid is not used
                    // here.
                    tblSoftwareImages? imageExists = _context.Query<tblSoftwareImages>(Global.SelectedDatabase).FirstOrDefault(b => b.image_id == imageid);
                    if (imageExists != null)
                    {
                        imageExists.labels = jtagsinformation == "" ? null : jtagsinformation;
                        _context.SaveChanges(Global.SelectedDatabase);
                    }

                    List<tblSoftwareImages> imageList = await _context.Query<tblSoftwareImages>(Global.SelectedDatabase).
                        Where(b => imageid == b.image_id).Select(b => new tblSoftwareImages
                        {
                            image_id = b.image_id,
                            labels = b.labels
                        }).ToListAsync();

                    if (imageList.Any())
                    {
                        result = true;
                    }
                    else
                    {
                        throw new System.ArgumentException("Invalid ImageId " + imageid.ToString() + " found");
                    }

                    break;
                // Falls back to the same system-label update as "allsystems".
                default:
                    tblsystems? targetExists1 = _context.Query<tblsystems>(Global.SelectedDatabase).FirstOrDefault(b => b.system_id == targetid);
                    if (targetExists1 != null)
                    {
                        targetExists1.labels = jtagsinformation == "" ? null : jtagsinformation;
                        _context.SaveChanges(Global.SelectedDatabase);
                    }

                    List<tblsystems> taglist1 = await _context.Query<tblsystems>(Global.SelectedDatabase).Where(b => targetid == b.system_id).
                        Select(b => new tblsystems
                        {
                            system_id = b.system_id,
                            labels = b.labels,

                        }).ToListAsync();
                    if (taglist1.Any())
                    {
                        result = true;
                    }
                    else
                    {
                        throw new System.ArgumentException("Invalid TargetId " + targetid.ToString() + " found");
                    }
                    break;
            }
            return result;
        }


        /// <summary>
        /// For "All Devices", deletes the system row together with its inventory, power states,
        /// credentials and its membership in group menuid. For any other group name, only the
        /// membership in group menuid is removed.
        /// </summary>
        public async Task<bool> Removesystem(int selectedtargetid, int menuid, string groupname)
        {
            var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);
            using IDbContextTransaction transaction = dbcontext.Database.BeginTransaction();
            try
            {
                if (groupname == "All Devices")
                {
                    tblsystems? targetDelete = await _context.Query<tblsystems>(Global.SelectedDatabase)
                    .Where(a => a.system_id == selectedtargetid).FirstOrDefaultAsync();

                    List<tblinventory> tblinventoryResult =  _context.Query<tblinventory>(Global.SelectedDatabase)
                        .Where(p => p.system_id == selectedtargetid).ToList();
                    List<tblSupportedPowerStates> tblsupportedpowerstateResult =  _context.Query<tblSupportedPowerStates>(Global.SelectedDatabase)
                        .Where(p => p.system_id == selectedtargetid).ToList();
                    // Membership rows are filtered by group_id == menuid too, so rows linking this
                    // system to other groups are not part of this removal.
                    List<tblGroupSystems> tblgroupsystemsResult =  _context.Query<tblGroupSystems>(Global.SelectedDatabase)
                        .Where(p => p.system_id == selectedtargetid && p.group_id == menuid).ToList();
                    List<tblSystemCredentials> tblsystemcredentialsResult =  _context.Query<tblSystemCredentials>(Global.SelectedDatabase)
                        .Where(p => p.system_id == selectedtargetid).ToList();

                    if (targetDelete != null)
                    {
                        _context.Remove<tblsystems>(Global.SelectedDatabase,targetDelete);
                    }

                    if (tblinventoryResult.Any())
                    {
                        _context.RemoveRange<tblinventory>(Global.SelectedDatabase, tblinventoryResult);
                    }
                    if (tblsupportedpowerstateResult.Any())
                    {
                        _context.RemoveRange<tblSupportedPowerStates>(Global.SelectedDatabase, tblsupportedpowerstateResult);
                    }
                    if (tblgroupsystemsResult.Any())
                    {
                        _context.RemoveRange<tblGroupSystems>(Global.SelectedDatabase, tblgroupsystemsResult);
                    }
                    if (tblsystemcredentialsResult.Any())
                    {
                        _context.RemoveRange<tblSystemCredentials>(Global.SelectedDatabase, tblsystemcredentialsResult); 
                    }

                    // A single save applies all the queued removals together; the transaction is
                    // committed only after it succeeds.
                    await _context.SaveChangesAsync(Global.SelectedDatabase);

              

                }
                else
                {
                    List<tblGroupSystems> tblgroupsystemsGroups = _context.Query<tblGroupSystems>(Global.SelectedDatabase)
                        .Where(p => p.system_id == selectedtargetid && p.group_id == menuid).ToList();

                    if (tblgroupsystemsGroups.Any())
                    {
                        _context.RemoveRange<tblGroupSystems>(Global.SelectedDatabase, tblgroupsystemsGroups);
                    }
                    await _context.SaveChangesAsync(Global.SelectedDatabase);

                }
                transaction.Commit();
                return true;

            }
            catch (Exception ex)
            {
                // Any failure in the lookups or the save rolls the transaction back before the
                // ArgumentException is thrown.
                transaction.Rollback();
                throw new ArgumentException(ex.Message);
            }

        }

        /// <summary>
        /// Adds a membership row linking targetid to group menuid, inside a transaction. Existing
        /// memberships of the system are left as they are.
        /// </summary>
        public async Task<bool> Movesystem(int menuid, int targetid)
        {
            var dbcontext = _contextFactory.GetContext(Global.SelectedDatabase);
            using IDbContextTransaction transaction = dbcontext.Database.BeginTransaction();
            try
            {
                // The id is looked up among ordinary groups first, then among master groups. The
                // master group is projected into tblGroupNames shape so both cases share one
                // variable.
                tblGroupNames? groupTableInfo = await _context.Query<tblGroupNames>(Global.SelectedDatabase)
                    .Where(a => a.group_id == menuid).FirstOrDefaultAsync();

                if (groupTableInfo == null)
                {
                    // Query for master group
                    groupTableInfo =  await _context.Query<tblMasterGroupNames>(Global.SelectedDatabase)
                    .Where(mgn => mgn.group_id == menuid)
                    .Select(mgn => new tblGroupNames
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

                int count =  _context.Query<tblGroupSystems>(Global.SelectedDatabase).Count();

                // Only the group id from the lookup is used for the new link row.
                tblGroupSystems groupsystems = new tblGroupSystems
                {
                    group_id = groupTableInfo.group_id,
                    system_id = targetid
                };
                _context.Add<tblGroupSystems>(Global.SelectedDatabase, groupsystems);
                await _context.SaveChangesAsync(Global.SelectedDatabase);

                transaction.Commit();
                return true;

            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw new ArgumentException(ex.Message);
            }

        }

        /// <summary>
        /// Returns the id of the first system whose dnsname equals the given name.
        /// </summary>
        public async Task<int> GetTargetId(string systemName)
        {
            try
            {
                var tblresult = await _context.Query<tblsystems>(Global.SelectedDatabase)
                .FirstOrDefaultAsync(a => a.dnsname == systemName);
                return tblresult.system_id;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }

        /// <summary>
        /// Returns the first system whose dnsname equals the given name, or null when none matches.
        /// </summary>
        public async Task<tblsystems> GettargetDetails(string systemName)
        {
            try
            {
                var tblresult = await _context.Query<tblsystems>(Global.SelectedDatabase)
                .FirstOrDefaultAsync(a => a.dnsname == systemName);
                return tblresult;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Standard dispose pattern: releases the selector and skips finalization; the context
        /// factory is not disposed here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _context != null)
            {
                _context.Dispose();
                _context = null;
            }
        }
    }
}
