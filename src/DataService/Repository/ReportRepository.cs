/*
 * Builds, stores and runs saved reports over the systems table. Getformatedquery turns a JSON
 * array of UI tokens into a space-separated query string. AddReport saves such a string on a group
 * row under a menu, and GetReportquery reads it back by group id. GetReportSystems and
 * GetreportbasedonQuery split off a trailing ORDERBY clause and pass the rest to Filtered, which
 * parses it into a parameterized Dynamic LINQ filter; they then sort the loaded rows in memory.
 * Group lookups check group_names first and fall back to master_group_names, and all methods share
 * the one injected context.
 */
using MelsaNix.DataAccess.Context;
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Linq.Dynamic.Core;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Every public method works through the single context field, which is null after Dispose.
    /// </summary>
    public class ReportRepository : IReportRepository, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared by Dispose(bool); shared by every query and save in
        /// the class.
        /// </summary>
        private AMPWebApiContext _context;

        /// <summary>
        /// Keeps the given context itself, so disposing this repository also disposes that context.
        /// </summary>
        public ReportRepository(AMPWebApiContext _context)
        {
            this._context = _context;
        }
        /// <summary>
        /// Each array element is read by its ToString text. The four labels in the switch become
        /// column names, operators and keywords pass through, and anything else is treated as a
        /// value. Example: ["Chassis", "=", "Desktop", "And", "Memory", "&gt;", "8"] gives chassis
        /// = "Desktop" And total_memory &gt; "8". A null array gives an empty string, which the
        /// report methods read as no filter.
        /// </summary>
        public async Task<string> Getformatedquery(JArray jArrayfiltercollection)
        {
            string formattedquery = string.Empty;
            try
            {
                if (jArrayfiltercollection != null)
                {
                    var queryList = new List<string>();
                    foreach (var item in jArrayfiltercollection)
                    {
                        switch (item.ToString())
                        {
                            // Only these four labels map to bare column names. An unlisted label
                            // falls to the default case and gets quoted, and Filtered rejects a
                            // quoted token in field position because its pattern needs a
                            // word-character field name.
                            case "Power Status":
                                queryList.Add("last_powerstate");
                                break;
                            case "Chassis":
                                queryList.Add("chassis");
                                break;
                            case "Memory":
                                queryList.Add("total_memory");
                                break;
                            case "System name":
                                queryList.Add("dnsname");
                                break;
                            // Filtered accepts only =, != and > as operators and And or Or as
                            // connectives; ASC and DESC are only meaningful after ORDERBY.
                            case "=":
                                queryList.Add(item.ToString());
                                break;
                            case "!=":
                                queryList.Add(item.ToString());
                                break;
                            case ">":
                                queryList.Add(item.ToString());
                                break;
                            case "ASC":
                                queryList.Add(item.ToString());
                                break;
                            case "DESC":
                                queryList.Add(item.ToString());
                                break;
                            case "And":
                                queryList.Add(item.ToString());
                                break;
                            case "Or":
                                queryList.Add(item.ToString());
                                break;
                            // ORDERBY marks where the filter ends; the report methods read the
                            // next two tokens as sort column and direction, as in ORDERBY dnsname
                            // DESC.
                            case "OrderBy":
                                queryList.Add("ORDERBY");
                                break;
                            default:
                                // Backslashes are doubled before quotes are escaped, so the
                                // backslash added before a quote is not doubled again. Filtered
                                // undoes both by dropping each escaping backslash.
                                queryList.Add("\"" + item.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
                                break;
                        }
                    }
                    // The report methods expect exactly this single-space format.
                    formattedquery = string.Join(" ", queryList);
                }
                return formattedquery;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as ArgumentException carrying only the original message.
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Takes a string built by Getformatedquery. Example: chassis = "Desktop" ORDERBY dnsname
        /// ASC filters on chassis = "Desktop" and then sorts by dnsname ASC.
        /// </summary>
        public async Task<IEnumerable<tblsystems>> GetReportSystems(string combinedQueryString)
        {
            try
            {
                var queryConditions = new List<string>();
                string orderbykey = string.Empty;
                string orderbyvalue = string.Empty;
                // An empty string loads every system without filtering or sorting.
                if (combinedQueryString == string.Empty)
                {
                    var res = await _context.systems.ToListAsync();
                    return res;
                }
                // Splitting on single spaces also cuts quoted values that contain spaces. Because
                // the tokens before ORDERBY are rejoined with single spaces, the filter text comes
                // back unchanged.
                var conditions = combinedQueryString.Split(" ");
                for (int i = 0; i < conditions.Length; i++)
                {
                    var query = conditions[i];
                    // On ORDERBY, the two following tokens are taken as column and direction. The
                    // loop then stops before adding ORDERBY, so it and everything after it are
                    // left out of the filter. If ORDERBY is the first token, the filter is empty
                    // and every system is sorted.
                    if (query == "ORDERBY")
                    {
                        orderbyvalue = conditions[i + 1];
                        orderbykey = conditions[i + 2];
                    }
                    if (orderbykey != string.Empty)
                        break;
                    else
                        queryConditions.Add(conditions[i]);
                }
                if (orderbykey != string.Empty)
                {
                    combinedQueryString = string.Join(" ", queryConditions);
                    var retres = await Filtered(combinedQueryString).ToListAsync();
                    var orderbytext = orderbyvalue + " " + orderbykey;
                    // Sorting runs in memory on the loaded list; text such as dnsname ASC is
                    // parsed by Dynamic LINQ as an ordering over tblsystems properties.
                    retres = retres.AsQueryable().OrderBy(orderbytext).ToList();
                    return retres;
                }
                else
                {
                    var res = await Filtered(combinedQueryString).ToListAsync();
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Every error here, including Filtered's invalid-query exception, reaches the
                // caller as ArgumentException with only its message.
                throw new ArgumentException(ex.Message);
            }

        }
        /// <summary>
        /// When condition is true, adds a group named menuname under the menu named headername, or
        /// reactivates an inactive group of that name. When false, updates the group_names row
        /// whose id is menuid. Group names are compared trimmed and case-insensitively.
        /// </summary>
        public async Task<int> AddReport(string headername, string menuname, string username, string selectedquery, bool condition, int menuid, string selectedviewquery,bool show_pie)
        {
            try
            {
                // The menu is matched by exact name, and no match ends in the Invalid ... name
                // exception below.
                var existingGroupHeader = await _context.menu_names
                    .Where(a => a.menu_name == headername)
                    .FirstOrDefaultAsync();
                if (existingGroupHeader != null)
                {
                    var headerValue = await _context.group_names
                        .Where(a => a.menu_id == existingGroupHeader.menu_id && a.group_name.ToLower().Trim() == menuname.ToLower().Trim())
                        .FirstOrDefaultAsync();
                    if (headerValue is null)
                    {
                        // A master row is projected into a new tblGroupNames that the context does
                        // not track; query_string, view_query and show_chart are not copied.
                        headerValue = await _context.master_group_names.Where(mgn => mgn.menu_id==existingGroupHeader.menu_id && mgn.group_name.ToLower().Trim() == menuname.ToLower().Trim()).Select( mgn => new tblGroupNames
                        {
                            group_id = mgn.group_id,
                            group_name = mgn.group_name,
                            menu_id = mgn.menu_id,
                            owner = mgn.owner,
                            date_created = mgn.date_created,
                            user_modified= mgn.user_modified,
                            date_modified= mgn.date_modified,
                            is_active= mgn.is_active
                        }).FirstOrDefaultAsync();
                    }
                    // Only in add mode does a name found in neither table create a row. In edit
                    // mode the code goes on to the update by menuid further down.
                    if (headerValue is null)
                    {
                        if (condition)
                        {
                            var objGroupHeaderValue = new tblGroupNames();
                            // group_id is returned after SaveChangesAsync, so the caller gets
                            // whatever key the insert leaves on the entity.
                            objGroupHeaderValue.group_id = 0;
                            objGroupHeaderValue.group_name = menuname.Trim();
                            objGroupHeaderValue.menu_id = existingGroupHeader.menu_id;
                            objGroupHeaderValue.owner = username;
                            objGroupHeaderValue.date_created = DateTime.Now;
                            objGroupHeaderValue.user_modified = username;
                            objGroupHeaderValue.query_string = selectedquery;
                            objGroupHeaderValue.view_query = selectedviewquery;
                            objGroupHeaderValue.is_active = true;
                            objGroupHeaderValue.show_chart = show_pie;
                            _context.group_names.Add(objGroupHeaderValue);
                            await _context.SaveChangesAsync();
                            return objGroupHeaderValue.group_id;
                        }

                    }
                    if (condition)
                    {
                        // Repeats the same two-table lookup. A match that is still active counts
                        // as a duplicate and ends the add with an exception, while an inactive
                        // match is reused and reactivated below.
                        var objGroupHeaderValue = await _context.group_names
                        .Where(a => a.menu_id == existingGroupHeader.menu_id && a.group_name.ToLower().Trim() == menuname.ToLower().Trim())
                        .FirstOrDefaultAsync();
                        if (objGroupHeaderValue is null)
                        {
                            objGroupHeaderValue = await _context.master_group_names.Where(mgn => mgn.menu_id == existingGroupHeader.menu_id && mgn.group_name.ToLower().Trim() == menuname.ToLower().Trim()).Select(mgn => new tblGroupNames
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
                        if (objGroupHeaderValue != null && objGroupHeaderValue.is_active)
                        {
                            throw new ArgumentException("Group name: " + menuname + " is already exists");
                        }
                        // The first lookup matched the same menu and name, so its id refers to the
                        // same row.
                        objGroupHeaderValue.group_id = headerValue.group_id;
                        objGroupHeaderValue.group_name = menuname.Trim();
                        objGroupHeaderValue.menu_id = existingGroupHeader.menu_id;
                        objGroupHeaderValue.owner = username;
                        objGroupHeaderValue.user_modified = username;
                        objGroupHeaderValue.date_modified = DateTime.Now;
                        objGroupHeaderValue.query_string = selectedquery;
                        objGroupHeaderValue.view_query = selectedviewquery;
                        objGroupHeaderValue.is_active = true;
                        objGroupHeaderValue.show_chart = show_pie;
                        // A group found only in master_group_names is a new object that the
                        // context does not track: its changes go to that row.
                        var masterGroup = _context.Entry(objGroupHeaderValue).State == EntityState.Detached ? await _context.master_group_names.FindAsync(objGroupHeaderValue.group_id) : null;
                        // Only the name, owner, modifier, modified date, query and active flag are
                        // copied to the master row.
                        if (masterGroup != null)
                        {
                            masterGroup.group_name = objGroupHeaderValue.group_name;
                            masterGroup.owner = username;
                            masterGroup.user_modified = username;
                            masterGroup.date_modified = objGroupHeaderValue.date_modified;
                            masterGroup.query_string = selectedquery;
                            masterGroup.is_active = true;
                        }
                        await _context.SaveChangesAsync();
                        return objGroupHeaderValue.group_id;
                    }
                    else
                    {
                        // Edit mode finds the group by menuid in group_names only and leaves
                        // is_active unchanged.
                        var objGroupHeaderValue = await _context.group_names
                       .Where(a => a.group_id == menuid)
                       .FirstOrDefaultAsync();
                        objGroupHeaderValue.group_name = menuname.Trim();
                        objGroupHeaderValue.menu_id = existingGroupHeader.menu_id;
                        objGroupHeaderValue.owner = username;
                        objGroupHeaderValue.user_modified = username;
                        objGroupHeaderValue.date_modified = DateTime.Now;
                        objGroupHeaderValue.query_string = selectedquery;
                        objGroupHeaderValue.view_query = selectedviewquery;
                        objGroupHeaderValue.show_chart = show_pie;
                        await _context.SaveChangesAsync();
                        return objGroupHeaderValue.group_id;
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid " + headername + " name");
                }
            }
            catch (Exception ex)
            {
                // The invalid-menu and duplicate-name exceptions thrown above also land here and
                // are rebuilt with the same message.
                throw new ArgumentException(ex.Message);
            }
        }
        /// <summary>
        /// Reads a saved query by group id, from group_names first. A master group supplies its
        /// query_string with an empty view query.
        /// </summary>
        public async Task<Reportquery> GetReportquery(int groupid)
        {
            Reportquery querylist = null;
            var objGroup = await _context.group_names.Where(a => a.group_id == groupid).FirstOrDefaultAsync();
            if (objGroup != null)
            {
                querylist = new Reportquery
                {
                    querystring = objGroup.query_string,
                    viewquery = objGroup.view_query
                };
            }
            else
            {
                var objMasterGroup = await _context.master_group_names.Where(a => a.group_id == groupid).FirstOrDefaultAsync();
                querylist = new Reportquery
                {
                    querystring = objMasterGroup.query_string,
                    viewquery = string.Empty
                };
            }
            return querylist;
        }
        /// <summary>
        /// Uses the same ORDERBY splitting and filtering as GetReportSystems but has no catch, so
        /// exceptions reach the caller with their own type.
        /// </summary>
        public async Task<IEnumerable<tblsystems>> GetreportbasedonQuery(string query)
        {
            var queryConditions = new List<string>();
            string orderbykey = string.Empty;
            string orderbyvalue = string.Empty;
            if (query == string.Empty)
            {
                var res = await _context.systems.ToListAsync();
                return res;
            }
            var conditions = query.Split(" ");
            for (int i = 0; i < conditions.Length; i++)
            {
                var queryCondition = conditions[i];
                if (queryCondition == "ORDERBY")
                {
                    orderbyvalue = conditions[i + 1];
                    orderbykey = conditions[i + 2];
                }
                if (orderbykey != string.Empty)
                    break;
                else
                    queryConditions.Add(conditions[i]);
            }
            if (orderbykey != string.Empty)
            {
                query = string.Join(" ", queryConditions);
                var retres = await Filtered(query).ToListAsync();
                var orderbytext = orderbyvalue + " " + orderbykey;
                retres = retres.AsQueryable().OrderBy(orderbytext).ToList();
                return retres;
            }
            else
            {
                var res = await Filtered(query).ToListAsync();
                return res;
            }
        }
        /// <summary>
        /// The systems that match the conditions of a report query (field op "value", joined by
        /// And/Or, a quote or backslash in a value written after a backslash), all systems when
        /// there are none. Each value goes to the dynamic LINQ expression as a parameter (@0, @1
        /// ...), so no value is read as expression text.
        /// </summary>
        private IQueryable<tblsystems> Filtered(string conditions)
        {
            if (conditions == string.Empty)
            {
                return _context.systems;
            }
            // Each match is one condition: a field name, an operator, and a quoted value in which
            // quotes and backslashes are escaped with a backslash. It is followed by " And ", " Or
            // " or the end of the string.
            var matches = Regex.Matches(conditions, @"(\w+) (=|!=|>) ""((?:[^""\\]|\\.)*)""( (?:And|Or) |$)").ToList();
            // Matches come in order without overlapping, so their joined text equals the input
            // only when they cover it with no gap. Any malformed or extra token fails this check;
            // for example, chassis = "Desktop" Or x is rejected.
            if (string.Concat(matches.Select(m => m.Value)) != conditions)
            {
                throw new ArgumentException("Invalid query: " + conditions);
            }
            // Drops each escaping backslash and keeps the character after it, so a value written
            // as a\"b is passed as a"b.
            var values = matches.Select(m => (object)Regex.Replace(m.Groups[3].Value, @"\\(.)", "$1")).ToArray();
            // Builds text such as chassis = @0 And total_memory > @1 with the values ["Desktop",
            // "8"]. Each placeholder is followed by its match's connective, which is empty for the
            // last match.
            return _context.systems.Where(string.Concat(matches.Select((m, i) => m.Groups[1].Value + " " + m.Groups[2].Value + " @" + i + m.Groups[4].Value)), values);
        }
        /// <summary>
        /// Returns the id of an active group with that name under menu id 4, matched
        /// case-insensitively, looking in group_names first and then master_group_names. Returns 0
        /// when filtername is empty or nothing matches.
        /// </summary>
        public async Task<int> GetmenuidbasedonSearch(string filtername)
        {
            int groupid = 0;
            if(filtername != string.Empty)
            {
                var group = await _context.group_names.Where(a => a.group_name.ToLower() == filtername.ToLower()  && a.is_active == true && a.menu_id == 4).FirstOrDefaultAsync();
                if(group != null)
                {
                    groupid = group.group_id;
                }
                else
                {
                    var masterGroup = await _context.master_group_names.Where(a => a.group_name.ToLower() == filtername.ToLower()  && a.is_active == true && a.menu_id== 4).FirstOrDefaultAsync();
                    groupid = masterGroup?.group_id ?? 0;
                }
                return groupid;
            }
            return groupid;
        }
        public void Dispose()
        {
            // Disposes the context through the virtual overload so a derived class can add its own
            // cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting the field to null after disposing makes a second Dispose call do nothing.
        /// </summary>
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
