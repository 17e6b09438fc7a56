/*
 * Declares software-image management: listing images with optional filtering, listing categories,
 * adding an uploaded file with tags, category and URL, and deleting an image by id.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.AspNetCore.Http;

namespace MelsaNix.DataService.Interfaces
{
    public interface ISoftwareRepository
    {
        Task<List<SoftwareImages>?> GetBIOSImageDetails(int imageId, bool isfiltering, string filtername);
        Task<List<tblSoftwareImageCategory>> GetImageCategory();
        Task<bool> AddBIOSImage(IFormFile formFile, string tagsArray, string category, string username, string filesize, string condition, int imageid, string url);
        Task<bool> DeleteImage(int imageid);
    }
}
