/*
 * Serves the KVM side of the API under api/KVMRedirection. Its actions open and close KVM sessions
 * through a KVM repository, store redirection data, stream viewer and document files, and answer
 * two status polls through a utilities repository. The session and file actions first apply the
 * same role gate on the caller's first role claim. The KVM actions read optional JSON keys through
 * JValue casts, so absent keys fall back to null or 0. The database action reads required keys
 * that throw when missing. File actions buffer the whole file in memory and choose a content type
 * from the file's extension.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.StaticFiles;
using Serilog;
using System.Security.Cryptography;
using Microsoft.VisualBasic;

namespace MelsaNix.Controllers
{
    /// <summary>
    /// The [controller] token makes the route prefix api/KVMRedirection, and each action appends
    /// its own segment.
    /// </summary>
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public  class KVMRedirectionController : ControllerBase
    {
        /// <summary>
        /// Receives the session, redirection and connect/disconnect calls; the utilities repository
        /// below serves only the two polling actions.
        /// </summary>
        private readonly IKVMRedirectionRepository kVMRedirectionRepository;
        
        private readonly IUtilitiesRepository  utilitiesRepository;
        

        /// <summary>
        /// Read only by DownloadFile, which takes its base folder from AppSettings:Filepath on
        /// Linux and from AppSettings:AMAKVMPath elsewhere.
        /// </summary>
        public IConfiguration Configuration { get; }

        public KVMRedirectionController(IKVMRedirectionRepository _kVMRedirectionRepository, IUtilitiesRepository _utilitiesRepository,IConfiguration  configuration)
        {
            this.kVMRedirectionRepository = _kVMRedirectionRepository;
           
            this.utilitiesRepository = _utilitiesRepository;
            Configuration = configuration;
        }

        [HttpPost("kvmredirection")]
        public async Task<IActionResult> GetKVMRedirection(object input)
        {
            // Same role gate as the group endpoints: the request is refused only when a first role
            // claim exists and is not "Standard User". Callers with no role claim go on.
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            if (input == null)
            {
                throw new AccessViolationException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(input.ToString());

            // Each key is cast to JValue, and a missing key gives null, so every field is
            // optional. A key holding an object or array fails the cast instead.
            JValue jhostname =(JValue)jsonObject["hostname"];
		
		    JValue jtarget_id = (JValue)jsonObject["target_id"];
		
		    JValue jusername =(JValue)jsonObject["username"];
		    
            JValue jsession_id =(JValue)jsonObject["session_id"];
		    
            JValue jgroup_name =(JValue)jsonObject["group_name"];
            JValue jconnection_id =(JValue)jsonObject["connection_id"];
            string hostname = null;

            int target_id =0; 

            string username = null; 

            string session_id = null; 
            
            string group_name = null; 

            string connection_id = null;

            // Defaults remain for absent keys: hostname stays null and target_id stays 0. A JSON
            // null that is present behaves differently for text, since Convert.ToString turns it
            // into an empty string, while Convert.ToInt32 turns it into 0.
            if (jhostname != null)
                {
                hostname = Convert.ToString(jhostname.Value);
                }

                
	            if (jtarget_id != null)
		        {
                // Convert.ToInt32 accepts a JSON number or numeric text, so 12 and "12" both give
                // 12. A value of 3.6 rounds to 4, and a value outside int range throws
                // OverflowException.
                target_id = Convert.ToInt32(jtarget_id.Value);
                }

               
                if (jusername != null)
			        {
			    username = Convert.ToString(jusername.Value);
			        }

                if (jsession_id != null)
                    {
                    session_id = Convert.ToString(jsession_id.Value);
                    }

               
                if (jgroup_name != null)
                {
                group_name = Convert.ToString(jgroup_name.Value);
                }

               
                if (jconnection_id != null)
                {
                connection_id = Convert.ToString(jconnection_id.Value);
                }

            // No field is validated here, so null and 0 defaults reach the repository unchanged.
            var result = await kVMRedirectionRepository.GetKVMRedirection(hostname, target_id,  username,  session_id,  group_name, connection_id);

            return Ok(result);
        }

        [HttpPost("kvmredirectionfromdb")]
        public async Task<IActionResult> GetKVMRedirectionfromDB(object data)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());
            // These four keys are read with Value<T>(), so unlike kvmredirection each one is
            // required and a missing key throws. json_response must be a JSON string, such as
            // serialised text. A nested object under that key cannot be read as a string and
            // throws.
            string system_name = jsonObject["system_name"].Value<string>(); 
            int system_id = jsonObject["system_id"].Value<int>();
            string user_id = jsonObject["user_id"].Value<string>();
            string json_response = jsonObject["json_response"].Value<string>();
            // The repository takes json_response before user_id, which is the reverse of the order
            // they are read above.
            var result = await kVMRedirectionRepository.GetKVMRedirectionfromDB(system_name, system_id, json_response,user_id);
            return Ok(result);
        }

        [HttpGet("downloadfile")]
        public async Task<IActionResult> DownloadFile(string file)
        {

            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }

            string path = string.Empty;

            // The operating system decides both the configured base folder and the subfolder
            // searched: kvmhandler on Linux, KVM Viewer elsewhere.
            if (OperatingSystem.IsLinux())
            {
                path = Configuration["AppSettings:Filepath"];
            }
            else
            {
                path = Configuration["AppSettings:AMAKVMPath"];
            }

            // The file is copied fully into memory so the FileStream can be closed before the
            // response is written.
            var memory = new MemoryStream();
            var selectedPath = string.Empty;
            try
            {
                // Searches every level below the subfolder for .exe files and keeps only their
                // bare names. Directory.GetFiles gives no defined order, so with several matches
                // the file served is not fixed. A missing folder, a missing config value or no
                // match at all throws, and the catch below turns each case into a 404.
                var fileNames = Directory.GetFiles(Path.Combine(path, OperatingSystem.IsLinux()?"kvmhandler":"KVM Viewer"), "*.exe", SearchOption.AllDirectories).Select(fileName => Path.GetFileName(fileName)).AsEnumerable().ToArray();
                selectedPath = Path.Combine(Path.Combine(path, OperatingSystem.IsLinux()?"kvmhandler":"KVM Viewer"), fileNames[0]);
                if (!System.IO.File.Exists(selectedPath))
                {
                    return NotFound();
                }
                using (var stream = new FileStream(selectedPath, FileMode.Open))
                {
                    await stream.CopyToAsync(memory);
                }
                // The copy leaves the position at the end, so the stream is rewound; without this
                // the response body would be empty.
                memory.Position = 0;
            }
            catch (Exception)
            {
                return NotFound();
            }
            return File(memory, GetContentType(selectedPath), selectedPath);
        }

        public async Task<IActionResult> DocumentsDownload([FromQuery] string fileUrl)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            // Serves a file named relative to the process's current directory, not relative to the
            // configured KVM folders.
            var basePath = Path.GetFullPath(Directory.GetCurrentDirectory());
            // GetFullPath resolves "." and ".." segments, so the check below sees where the path
            // really points. With base /app, "docs/a.pdf" becomes /app/docs/a.pdf and passes,
            // while "../etc/x" becomes /etc/x and returns a 404. A rooted fileUrl replaces the
            // base in Path.Combine and is caught the same way.
            var filePath = Path.GetFullPath(Path.Combine(basePath, fileUrl));
            // The trailing separator stops a sibling folder from matching: with base /app the
            // prefix is /app/, so /app2/file fails even though it starts with /app. The comparison
            // is ordinal, so case must match exactly. A null fileUrl makes Path.Combine throw.
            var basePrefix = Path.TrimEndingDirectorySeparator(basePath) + Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(basePrefix, StringComparison.Ordinal))
            {
                return NotFound();
            }
            if (!System.IO.File.Exists(filePath))
            {
                return NotFound();
            }
            var memory = new MemoryStream();
            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                await stream.CopyToAsync(memory);
            }
            memory.Position = 0;
            return File(memory, GetContentType(filePath), filePath);
        }

        private string GetContentType(string path)
        {
            // Chooses the MIME type from the file extension alone. For example, report.pdf gives
            // application/pdf, while a name with an unknown extension or none falls back to
            // application/octet-stream.
            var provider = new FileExtensionContentTypeProvider();
            string contentType;
            if (!provider.TryGetContentType(path, out contentType))
            {
                contentType = "application/octet-stream";
            }

            return contentType;
        }

        [HttpPost("kvmconnectdisconnect")]
        public async Task<IActionResult> KVMConnectDisconnect(object data)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            if (identity != null)
            {
                var userClaims = identity.Claims;
                var roleclaim = userClaims.Where(x => x.Type == ClaimTypes.Role).FirstOrDefault();
                if (roleclaim != null && roleclaim.Value != "Standard User")
                {
                    throw new AccessViolationException("Action is invalid");
                }
            }
            if (data == null)
            {
                throw new ArgumentException("inputs are empty");
            }
            JObject jsonObject = JObject.Parse(data.ToString());

            // Reads optional keys the same way as kvmredirection, plus action and instencenumber,
            // which default to null and 0 when absent.
            JValue jhostname =(JValue)jsonObject["hostname"];
		
		    JValue jtarget_id = (JValue)jsonObject["target_id"];

            JValue jaction =(JValue)jsonObject["action"];
		
		    JValue jinstencenumber = (JValue)jsonObject["instencenumber"];
		
		    JValue jusername =(JValue)jsonObject["username"];
		    
            JValue jsession_id =(JValue)jsonObject["session_id"];
		    
            JValue jgroup_name =(JValue)jsonObject["group_name"];
            JValue jconnection_id =(JValue)jsonObject["connection_id"];
            string hostname = null;
            int target_id =0;
            string action = null; 
            int instencenumber =0;
            string username = null; 

            string session_id = null; 
            
            string group_name = null; 

            string connection_id = null;
             if (jhostname != null)
                {
                hostname = Convert.ToString(jhostname.Value);
                }

                if (jtarget_id != null)
                {
                target_id = Convert.ToInt32(jtarget_id.Value);
                }

                if (jaction != null)
                {
                action = Convert.ToString(jaction.Value);
                }

                if (jinstencenumber != null)
                {
                // Converted the same way as target_id: numeric text is accepted, and a JSON null
                // gives 0.
                instencenumber = Convert.ToInt32(jinstencenumber.Value);
                }


                if (jusername != null)
                {
                    username = Convert.ToString(jusername.Value);
                }

                if (jsession_id != null)
                    {
                    session_id = Convert.ToString(jsession_id.Value);
                    }

               
                if (jgroup_name != null)
                {
                group_name = Convert.ToString(jgroup_name.Value);
                }

               
                if (jconnection_id != null)
                {
                connection_id = Convert.ToString(jconnection_id.Value);
                }
            
            // Arguments follow the repository's order, with instencenumber third and action last,
            // not the order they were read.
            var result = await kVMRedirectionRepository.KVMConnectDisconnect(hostname, target_id,  instencenumber,  username,  session_id,  group_name, connection_id, action);
            return Ok(result);
        }

        /// <summary>
        /// The handshake and waiting-lobby polls skip the role gate, so any authenticated caller
        /// can reach them. All three route segments bind directly to the parameters; the two int
        /// segments reject non-numeric text before the action runs.
        /// </summary>
        [HttpGet("handshake/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Updatestatus(int process_id,string browser_session_id,int system_id)
        {
            var result = await utilitiesRepository.Updatestatus(process_id,browser_session_id,system_id);
            // Returned as a JsonResult, so the poll reply is always JSON regardless of the
            // request's Accept header.
            return new JsonResult(result);
        }

        [HttpGet("waitinglobby/{process_id}/{browser_session_id}/{system_id}")]
        public async Task<IActionResult> Waiting(int process_id,string browser_session_id,int system_id)
        {
            // Same route shape and response type as the handshake, delegating to the utilities
            // repository's Waiting call.
            var result = await utilitiesRepository.Waiting(process_id,browser_session_id,system_id);
            return new JsonResult(result);
        }
    }
}
