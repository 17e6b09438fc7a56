using Newtonsoft.Json.Linq;
using System.Net;
using System.Text;

namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Values and helpers shared by every part of the API. The class is not static because some
    /// callers make an instance of it; its shared values are static members.
    /// </summary>
    public partial class Global
    {
        /// <summary>
        /// The database every repository works on: "postgres" or "mssql". Set at the start from
        /// Locations:SelectedDatabase.
        /// </summary>
        public static string SelectedDatabase = "postgres";

        public static string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelsaNix");

        public static string linuxappSettingsPath = Path.Combine(appDataPath, "settings");

        public static string windowsappSettingsPath = Path.Combine(appDataPath, "settings");

        /// <summary>
        /// The management agent; it is always reached on this machine.
        /// </summary>
        public const string AgentUrl = "http://localhost:8080";

        // Agent command names, sent as the "Command" of a request document.
        public const string powerstatus = "powerstatus";
        public const string availablepowerstates2 = "availablepowerstates2";

        /// <summary>
        /// A POST of the request document (made by GetvalidJSON) to the agent's command route, with
        /// the body already written.
        /// </summary>
        public static HttpWebRequest ConstructHttpRequest(string json)
        {
#pragma warning disable SYSLIB0014
            var request = (HttpWebRequest)WebRequest.Create(AgentUrl + "/command");
#pragma warning restore SYSLIB0014
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(json);
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return request;
        }

        /// <summary>
        /// Throws when the agent's reply carries a non-zero error code, nested under "error" or at
        /// the top level; code 0 passes.
        /// </summary>
        public static void CheckHostError(JObject reply, string systemName)
        {
            var error = reply["error"] as JObject ?? reply;
            int code = (int?)error["ErrorCode"] ?? 0;
            if (code != 0)
            {
                throw new Exception(systemName + ": " + ((string?)error["ErrorMessage"] ?? "error " + code));
            }
        }
    }
}
