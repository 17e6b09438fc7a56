/*
 * Serves software image endpoints under api/Software: listing image details with optional
 * filtering, listing categories, uploading an image from a multipart form and deleting an image by
 * id. Each action reads its input from the JSON body or form and forwards it to the injected
 * software repository, returning 200 OK or a JsonResult. Upload and delete first check the
 * caller's role claim and throw when it holds any value other than Standard User; a missing role
 * claim lets the request through.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System.Security.Claims;

namespace MelsaNix.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class SoftwareController : ControllerBase
    {
        /// <summary>
        /// Supplied by dependency injection and shared by all four actions.
        /// </summary>
        private readonly ISoftwareRepository softwareRepository;

        public SoftwareController(ISoftwareRepository _softwareRepository)
        {
            softwareRepository = _softwareRepository;
        }

        [HttpPost("biosimages")]
        public async Task<IActionResult> GetBIOSImageDetails(Object inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            JObject jObject = JObject.Parse(inputs.ToString());
            // imageid and isfiltering are cast directly, so they need values of those types;
            // filtername may be absent and then arrives as null.
            int imageid = (int)((JValue?)jObject["imageid"]);
            string filtername = (string?)jObject["filtername"];
            bool isfiltering = (bool)((JValue?)jObject["isfiltering"]);

            var result = await softwareRepository.GetBIOSImageDetails(imageid, isfiltering, filtername);
            return Ok(result);
        }

        [HttpGet("imagecategory")]
        public async Task<IActionResult> GetImageCategory()
        {
            var result = await softwareRepository.GetImageCategory();
            return Ok(result);
        }

        [Route("addsoftwareimages")]
        [RequestSizeLimit(10_000_000_000)]
        [RequestFormLimits(MultipartBodyLengthLimit = 10_000_000_000)]
        [HttpPost]
        public async Task<IActionResult> AddBIOSImage([FromForm] FormData files)
        {
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var userRole = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRole != null)
                {
                    if (userRole.Value != "Standard User")
                    {
                        throw new System.AccessViolationException("Action is invalid");
                    }
                }
            }
            Uri accessUri = new Uri($"{Request.Scheme}://{Request.Host}");
            string accessUrl = accessUri.AbsoluteUri;
            var file = files.File;
            // A missing tag string becomes empty, and all double quotes are stripped, so
            // ["bios","v2"] is passed as [bios,v2].
            var tagsArray = files.TagsArray == null ? "" : files.TagsArray.Replace("\"", "");
            var filecategory = files.Category;
            var username = files.Username;
            var filesize = files.Filesize;
            var filecondition = files.Condition;
            var imageid = files.ImageId;
            var result = await softwareRepository.AddBIOSImage(file, tagsArray, filecategory, username, filesize, filecondition, imageid, accessUrl);
            return Ok(result);
        }

        [HttpPost("deletesoftware")]
        public async Task<IActionResult> DeleteSoftware(Object inputs)
        {
            if (HttpContext.User.Identity is ClaimsIdentity identity)
            {
                var userRole = identity.Claims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (userRole != null)
                {
                    if (userRole.Value != "Standard User")
                    {
                        throw new System.AccessViolationException("Action is invalid");
                    }
                }
            }
            
            if (inputs == null)
            {
                throw new ArgumentException("inputs are empty");
            }

            JObject jObject = JObject.Parse(inputs.ToString());
            // The image id is cast directly from the body, so it must be an integer-convertible
            // value.
            int imageid = (int)((JValue?)jObject["imageid"]);

            var result = await softwareRepository.DeleteImage(imageid);
            return new JsonResult(result);
        }
    }
}
