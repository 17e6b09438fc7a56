/*
 * Stores and looks up software image records and their files in whichever database
 * Global.SelectedDatabase names. Most reads and writes go through the shared IDBSelector. A
 * context from IDbContextFactory is used for the raw-SQL filtered listing and to open the delete
 * transaction. Listing resolves an image id to a group name, which then picks a category, and
 * returns display copies of the matching rows. Adding or editing first writes the uploaded file to
 * a "keys" or "softwares" folder under AppSettings:WindowsISOPath, then saves a row whose path and
 * url depend on which folder was used. Deleting removes the file from disk before the row.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;


namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Every query and save here passes Global.SelectedDatabase, so all methods act on the database
    /// selected at the time of the call.
    /// </summary>
    public class SoftwareRepository : ISoftwareRepository
    {
        private readonly IDbContextFactory _contextFactory;
        /// <summary>
        /// Shared selector that takes a database name on each call; used for most queries and for
        /// all adds, removes and saves.
        /// </summary>
        private IDBSelector _context;
        private readonly AppSettings _appSettings;
        private readonly ILogger<SoftwareRepository> _logger;
        /// <summary>
        /// Read by AddBIOSImage for the AppSettings:WindowsISOPath base folder.
        /// </summary>
        public IConfiguration Configuration { get; }
        public SoftwareRepository(IDBSelector _context, IOptions<AppSettings> options, IConfiguration _configuration , IDbContextFactory contextFactory, ILogger<SoftwareRepository> logger)
        {
            _appSettings = options.Value;
            this._context = _context;
            Configuration = _configuration;
            _contextFactory= contextFactory;
            _logger = logger;
        }
        /// <summary>
        /// Only one branch runs. Filtering wins whatever imageId is, then imageId 3, then a
        /// category whose name equals the group name; if none applies, the list is empty. Each
        /// result is labelled with the group name, has image_url blanked and has image_path cut to
        /// the file name. For example, "D:\iso\softwares\tool.iso" becomes "tool.iso".
        /// </summary>
        public async Task<List<SoftwareImages>> GetBIOSImageDetails(int imageId, bool isfiltering,string filtername)
        {
            // This factory context is only used by the filtering branch below.
            var context =  _contextFactory.GetContext(Global.SelectedDatabase);
            List<SoftwareImages> softwareImages = new List<SoftwareImages>();

            // Check if the group exists in the master table
            var masterGroup = await _context.Query<tblMasterGroupNames>(Global.SelectedDatabase)
                                                  .Where(mgn => mgn.group_id == imageId)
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
                                                  })
                                                  .FirstOrDefaultAsync();

            // Fallback to the original table if not found in the master table
            var imageGroup = masterGroup ?? await _context.Query<tblGroupNames>(Global.SelectedDatabase)
                                                              .Where(mgn => mgn.group_id == imageId)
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
                                                              })
                                                              .FirstOrDefaultAsync();
            // An image id that names no group has no images.
            if (imageGroup == null)
            {
                return softwareImages;
            }

            // Matched by name, not id, so a group whose name has no category row gives null here
            // and falls through to an empty result unless filtering or imageId 3 applies.
            var imageCategory = await _context.Query<tblSoftwareImageCategory>(Global.SelectedDatabase)
                                                .Where(a => a.image_category_name == imageGroup.group_name)
                                                .FirstOrDefaultAsync();
            // Filtering still requires the group lookup above to succeed, but its results are not
            // limited to that group's category.
            if (isfiltering == true)
            {
                // FromSqlRaw turns the {0} placeholder into a DbParameter, so filtername is sent
                // as a parameter value rather than joined into the SQL text.
                var query = "select * from get_softwares_filtered({0})";


                // Only this branch sorts, newest first; the other branches return rows in whatever
                // order the database gives.
                var biosImages = await context.Set<tblSoftwareImages>()
                                                    .FromSqlRaw(query, filtername)
                                                    .OrderByDescending(x => x.date_created)
                                                    .ToListAsync();

                foreach (var bios in biosImages)
                {
                    SoftwareImages MyBiosImages = new SoftwareImages()
                    {
                        image_id = bios.image_id,
                        image_name = bios.image_name,
                        image_category_id = bios.image_category_id,
                        image_path = System.IO.Path.GetFileName(bios.image_path),
                        image_url = string.Empty,
                        owner = bios.owner,
                        date_created = bios.date_created,
                        user_modified = bios.user_modified,
                        date_modified = bios.date_modified,
                        labels = bios.labels,
                        category_name = imageGroup.group_name,
                        filesize = bios.filesize,
                    };
                    softwareImages.Add(MyBiosImages);
                }
            }
            else if (imageId == 3)
            {
                // Group 3 lists the whole table, with no category filter, and tags every row with
                // group 3's name.
                var BiosDetails = await _context.Query<tblSoftwareImages>(Global.SelectedDatabase).ToListAsync();
                foreach (var data in BiosDetails)
                {
                    SoftwareImages MyBiosImages = new SoftwareImages()
                    {
                        image_id = data.image_id,
                        image_name = data.image_name,
                        image_category_id = data.image_category_id,
                        image_path = System.IO.Path.GetFileName(data.image_path),
                        image_url = string.Empty,
                        owner = data.owner,
                        date_created = data.date_created,
                        user_modified = data.user_modified,
                        date_modified = data.date_modified,
                        labels = data.labels,
                        category_name = imageGroup.group_name,
                        filesize = data.filesize,

                    };
                    softwareImages.Add(MyBiosImages);
                }
            }
            else if (imageCategory != null)
            {

                // Only rows whose category id equals the category found by name are returned.
                var exactMatchImages = await _context.Query<tblSoftwareImages>(Global.SelectedDatabase)
                            .Where(a => a.image_category_id == imageCategory.image_category_id)
                            .ToListAsync();

                foreach (var data in exactMatchImages)
                {
                    SoftwareImages MyBiosImages = new SoftwareImages()
                    {
                        image_id = data.image_id,
                        image_name = data.image_name,
                        image_category_id = data.image_category_id,
                        image_path = System.IO.Path.GetFileName(data.image_path),
                        image_url = string.Empty,
                        owner = data.owner,
                        date_created = data.date_created,
                        user_modified = data.user_modified,
                        date_modified = data.date_modified,
                        labels = data.labels,
                        category_name = imageGroup.group_name,
                        filesize = data.filesize,
                    };
                    softwareImages.Add(MyBiosImages);
                }
            }

            // Never null; an unknown group or an unmatched category gives an empty list.
            return softwareImages;
        }

        /// <summary>
        /// Get all the image categories in the system
        /// </summary>
        public async Task<List<tblSoftwareImageCategory>> GetImageCategory()
        {
            // Returns every category row unfiltered and in database order.
            return await _context.Query<tblSoftwareImageCategory>(Global.SelectedDatabase).ToListAsync();
        }

        /// <summary>
        /// Adding BIOS Image to bios path
        /// </summary>
        public async Task<bool> AddBIOSImage(IFormFile formFile, string tagsArray, string category, string username, string filesize, string condition, int imageid, string url)
        {
            bool success = false;
            List<tblSoftwareImages> softwareImages = new List<tblSoftwareImages>();
            // These path joins run before the try block. Path.Combine throws ArgumentNullException
            // when the setting is missing, and that exception is neither logged nor wrapped.
            var basePath = Configuration["AppSettings:WindowsISOPath"];
            string subFolderPath = Path.Combine(basePath, "softwares");
            string keysFolderPath = Path.Combine(basePath, "keys");
            // The local machine name becomes the host part of urls for non-key files.
            string hostname = Dns.GetHostName();
            try
            {
                if (formFile != null)
                {
                    // GetFileName drops any directories in the client-supplied name, so the file
                    // always lands directly in the chosen folder.
                    string fileName = Path.GetFileName(formFile.FileName);
                    // Convert.ToInt32 throws FormatException on non-numeric text, caught below. A
                    // null category converts to 0, which uses the softwares folder.
                    if (Convert.ToInt32(category) == 7)
                    {
                        if (!Directory.Exists(keysFolderPath))
                        {
                            Directory.CreateDirectory(keysFolderPath);
                        }
                        // FileMode.Create overwrites an existing file with the same name without
                        // warning.
                        using (var fileStream = new FileStream(Path.Combine(keysFolderPath, fileName), FileMode.Create))
                        {
                            formFile.CopyTo(fileStream);
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(subFolderPath))
                        {
                            Directory.CreateDirectory(subFolderPath);
                        }
                        // Specify the path to save the file
                        using (var fileStream = new FileStream(Path.Combine(subFolderPath, fileName), FileMode.Create))
                        {
                            // Copy the uploaded file to the specified path
                            formFile.CopyTo(fileStream);
                        }
                    }
                }
                // The add path reads formFile.FileName, so it needs an uploaded file. Without one,
                // the null reference is caught and rethrown as ArgumentException.
                if(condition == "add")
                {
                    var count = _context.Query<tblSoftwareImages>(Global.SelectedDatabase).Count();
                    var newImage = new tblSoftwareImages()
                    {
                        image_name = Path.GetFileName(formFile.FileName),
                        image_category_id = Convert.ToInt32(category),
                        image_url = Convert.ToInt32(category) == 7 ? Path.Combine(keysFolderPath, Path.GetFileName(formFile.FileName)) : "https://" + hostname + "/isopath/" + Path.GetFileName(formFile.FileName),
                        image_path = Convert.ToInt32(category) == 7 ? Path.Combine(keysFolderPath, Path.GetFileName(formFile.FileName)) : Path.Combine(subFolderPath, Path.GetFileName(formFile.FileName)),
                        owner = username,
                        date_created = DateTime.Now,
                        date_modified = DateTime.Now,
                        labels = tagsArray.ToString(),
                        filesize = filesize
                    };
                    softwareImages.Add(newImage);
                    // Queued through the selector for the selected database and written by the
                    // following save.
                    _context.AddRange(Global.SelectedDatabase,softwareImages);
                    await _context.SaveChangesAsync(Global.SelectedDatabase);
                    success = true;
                }
                else
                {
                    // If no row has imageid, the first property access below throws and ends as
                    // ArgumentException.
                    var biosImages = await _context.Query<tblSoftwareImages>(Global.SelectedDatabase).Where(a => a.image_id == imageid).FirstOrDefaultAsync();
                    string sv_image_url = string.Empty;
                    string sv_image_path = string.Empty;
                    // A new file recomputes path and url from the category, as on add. Without a
                    // file the stored ones are kept, even when the category changes, so the file
                    // stays in its old folder.
                    if (formFile != null)
                    {
                        sv_image_url = Convert.ToInt32(category) == 7 ? Path.Combine(keysFolderPath, Path.GetFileName(formFile.FileName)) : "https://" + hostname + "/isopath/" + Path.GetFileName(formFile.FileName);

                        sv_image_path = Convert.ToInt32(category) == 7 ? Path.Combine(keysFolderPath, Path.GetFileName(formFile.FileName)) : Path.Combine(subFolderPath, Path.GetFileName(formFile.FileName));
                    }
                    else
                    {
                        sv_image_url = biosImages.image_url;
                        sv_image_path = biosImages.image_path;
                    }

                    biosImages.image_name = formFile != null ? Path.GetFileName(formFile.FileName) : biosImages.image_name;
                    // Category is always overwritten, even when no new file was sent.
                    biosImages.image_category_id = Convert.ToInt32(category);
                    biosImages.image_url = sv_image_url;
                    biosImages.image_path = sv_image_path;
                    biosImages.user_modified = username;
                    biosImages.date_modified = DateTime.Now;
                    // An empty tag string clears labels to null instead of storing "".
                    biosImages.labels = tagsArray == string.Empty ? null : tagsArray.ToString();
                    // A null filesize keeps the stored size.
                    biosImages.filesize = filesize != null ? filesize : biosImages.filesize;
                    await _context.SaveChangesAsync(Global.SelectedDatabase);
                    success = true;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The rethrow replaces the original exception, so
                // callers see only the generic text and not the original type or stack.
                _logger.LogError("Error while adding a file: " + ex.Message);
                throw new ArgumentException("Error while adding a file.");
            }
            return success;
        }

        /// <summary>
        /// Delete Bios Image from bios path
        /// </summary>
        /// <param name="imageid"></param>
        public async Task<bool> DeleteImage(int imageid)
        {
            bool success = false;

            var context = _contextFactory.GetContext(Global.SelectedDatabase);
            // The transaction is opened on the factory context for the selected database, while
            // the lookup and removal run through _context.
            using (var transaction = context.Database.BeginTransaction())
            {
                try
                {
                    var imageDetails = await _context.Query<tblSoftwareImages>(Global.SelectedDatabase).Where(a => a.image_id == imageid).FirstOrDefaultAsync();

                    if (imageDetails != null)
                    {
                        //Getting the file from the path and check whether the file exists in the path.
                        FileInfo fi = new FileInfo(imageDetails.image_path);
                        if(fi.Exists)
                        {
                            // The file is deleted before the row is removed. If the save then
                            // fails, the rollback cannot restore the file.
                            fi.Delete();
                        }
                        _context.Remove(Global.SelectedDatabase,imageDetails);
                        await _context.SaveChangesAsync(Global.SelectedDatabase);
                        success = true;
                    }
                    // Commit also runs when no row was found, which has no effect on the data.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback runs before the rethrow. The original exception type is replaced,
                    // but its message is kept.
                    transaction.Rollback();
                    throw new ArgumentException(ex.Message);
                }
            }
            return success;
        }
    }
}
