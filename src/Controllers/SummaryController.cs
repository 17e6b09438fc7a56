/*
 * Returns the summary details for the user named in the URL path, delegating entirely to the
 * injected summary repository.
 */
using MelsaNix.DataAccess.Context;
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MelsaNix.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class SummaryController : ControllerBase
    {
        private readonly ISummaryDetailsRepository summarydetailsRepository;

        public SummaryController(ISummaryDetailsRepository _summarydetailsRepository, AMPWebApiContext _context, IConfiguration _configuration)
        {
            summarydetailsRepository = _summarydetailsRepository;
        }

        /// <summary>
        /// Answers GET api/Summary/summary/{username}; the username comes from the route and is
        /// passed on unchanged.
        /// </summary>
        [HttpGet("summary/{username}")]
        public async Task<IActionResult> GetSummaryDetails(string username)
        {
            var result = await summarydetailsRepository.GetSummaryDetails(username);
            return Ok(result);
        }
    }
}
