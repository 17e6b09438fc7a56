/*
 * Reads one summary row for the selected database from the get_summary() database function, and on
 * disposal releases the shared IDBSelector it was given.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.Models;
using MelsaNix.Source_Files;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelsaNix.DataService.Repository
{
    public class SummaryDetailsRepository : ISummaryDetailsRepository,IDisposable
    {
        private IDBSelector _context;
        private readonly IDbContextFactory _contextFactory;
        public IConfiguration Configuration { get; }
        public SummaryDetailsRepository(IDBSelector _context,IConfiguration _configuration, IDbContextFactory contextFactory) {
            this._context = _context;
            Configuration = _configuration;
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// To fetch Summary details
        /// </summary>
        public async Task<Summarydetails> GetSummaryDetails(string username) {
            // The query uses a factory context, which Dispose below does not release; only
            // _context is released.
            var context = _contextFactory.GetContext(Global.SelectedDatabase);
            // The username argument is not passed to the function, so every caller gets the same
            // summary. FirstOrDefaultAsync yields null when the function returns no rows.
            var SummaryDetails = await context.Set<Summarydetails>()
                                            .FromSqlRaw("select * from get_summary()")
                                            .FirstOrDefaultAsync();
            return SummaryDetails;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting _context to null after disposing makes a repeated Dispose call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_context != null)
                {
                    _context.Dispose();
                    _context = null;
                }
            }
        }
    }
}
