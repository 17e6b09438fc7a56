using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;
using System.Net;

namespace MelsaNix.DataService.Repository
{
    // Members whose callers are not in the build yet; each is written by the issue that brings its caller in.
    public partial class UtilitiesRepository
    {
        public Task<List<Imagefiledata>> GetSoftwareFiles() => throw new NotImplementedException();
        public Task<bool> Updatestatus(int process_id, string browser_session_id, int system_id) => throw new NotImplementedException();
        public Task<bool> AddexternalThread(int process_id, string browser_session_id, int system_id) => throw new NotImplementedException();
        public Task<string> Waiting(int process_id, string browser_session_id, int system_id) => throw new NotImplementedException();
    }
}
