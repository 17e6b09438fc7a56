/*
 * Lets a request reach later middleware only when ITokenManager reports the current token as
 * valid; otherwise it answers 401 with an empty body.
 */
using MelsaNix.DataService.Interfaces;
using System.Threading.Tasks;

namespace MelsaNix.DataAccess.Context
{
    public class TokenManagerMiddleware : IMiddleware
    {
        private readonly ITokenManager _tokenManager;

        public TokenManagerMiddleware(ITokenManager tokenManager)
        {
            _tokenManager = tokenManager;
        }

        public async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            var isvalid = await _tokenManager.IsCurrentValidToken();
			
            if (isvalid)
            {
                await next(context);
                return;
            }

            // next is not called on this path, so no endpoint runs for a rejected request.
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        }  
    }
}
