/*
 * Serves the bare api/default GET route: it logs an informational message and answers with a 403
 * problem response instead of data.
 */
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore.Storage;

namespace MelsaNix.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DefaultController : ControllerBase
    {
        private readonly ILogger<DefaultController> _logger;
        private readonly IDefaultRepository defaultRepository;

        public DefaultController(ILogger<DefaultController> logger, IDefaultRepository _defaultRepository)
        {
            _logger = logger;
            defaultRepository=_defaultRepository;
        }



        [HttpGet]
        public async Task<IActionResult> Get()
        {
            _logger.LogInformation("Application Started");
            // Problem builds a ProblemDetails body from the detail text, a null instance, status
            // 403, the title and a type URI, so callers see a forbidden error.
            return Problem("This is default route to API", null, 403, "Authenticated user is not authorized.", "/docs/errors/forbidden");
        }

    }
}
