using System;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace MelsaNix.DataAccess.CustomException
{
    /// <summary>
    /// First-in-pipeline handler: sets the CSP header, mirrors the bearer token into a cookie, and
    /// turns any exception raised before the response starts into a JSON 400.
    /// </summary>
    public class ExceptionHandlingMiddleware
    {
        public RequestDelegate requestDelegate;
        private readonly ILogger<ExceptionHandlingMiddleware> _logger;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration config;
        public int TokenDuration { get; set; }

        public ExceptionHandlingMiddleware(RequestDelegate requestDelegate, ILogger<ExceptionHandlingMiddleware> logger, IConfiguration _config, IHttpContextAccessor httpContextAccessor)
        {
            this.requestDelegate = requestDelegate;
            this._logger = logger;
            config = _config;
            // Throws at construction if jwtConfig:Duration is missing or not an integer, which
            // stops the middleware from being built.
            TokenDuration = int.Parse(config.GetSection("jwtConfig").GetSection("Duration").Value);
            this._httpContextAccessor = httpContextAccessor;
        }
        public async Task Invoke(HttpContext context)
        {
            try
            {
                // A fresh random value per request so the nonce in the policy differs on every
                // response.
                var nonce = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                string csp = $"default-src 'self'; script-src 'self' 'nonce-{nonce}'; style-src 'self' 'nonce-{nonce}'; img-src 'self' data:; font-src 'self'; object-src 'none'; base-uri 'self'; form-action 'self'; frame-ancestors 'none'; upgrade-insecure-requests";

                // Set before the next handler runs, so it is present even when the response is
                // started downstream.
                context.Response.Headers.Append("Content-Security-Policy", csp);

                var authorizationHeaderValue = context.Request.Headers["authorization"];
                // Skips the cookie when the header is absent or not in scheme-plus-parameter form.
                if (!String.IsNullOrEmpty(authorizationHeaderValue) && AuthenticationHeaderValue.TryParse(authorizationHeaderValue, out var authorizationHeader))
                {
                    var token = authorizationHeader.Parameter;
                    // Deferred to OnStarting because cookies can only be added before headers are
                    // sent.
                    context.Response.OnStarting(() =>
                    {

                        context.Response.Cookies.Append("ADMP-Authorization", token, new CookieOptions
                        {
                            HttpOnly = true,
                            Secure = true, // Ensure the cookie is only sent over HTTPS
                            SameSite = SameSiteMode.Strict,
                            Path = "/" // Set the path to your API's path if needed
                        });

                        return Task.CompletedTask;
                    });
                }

                // Anything thrown downstream lands in the catch below.
                await requestDelegate.Invoke(context);
            }
            catch (Exception ex)
            {
                // Writes the JSON error; once the response has started, the status and content
                // type can no longer be changed, so the exception goes on to the server.
                _logger.LogError(ex.Message);
                if (context.Response.HasStarted)
                {
                    throw;
                }
                await HandleException(context, ex);
            }
        }
        private static Task HandleException(HttpContext context, Exception ex)
        {
            // The messages of the exceptions the program throws for its users go to the client as
            // they are, but for the null-reference message; any other exception (a database or
            // library failure) is replaced with a generic text. Code is always 400.
            var message = ex is ArgumentException || ex is AccessViolationException || ex.GetType() == typeof(Exception) ? ex.Message : "Something Went Wrong";
            var result = JsonConvert.SerializeObject(new { error = message == "Object reference not set to an instance of an object." ? "Something Went Wrong" : message, code = 400 });
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return context.Response.WriteAsync(result);
        }


        /// <summary>
        /// Needs a seekable body stream; position is reset to 0 afterward so later readers see the
        /// whole body.
        /// </summary>
        private async Task<string> ReadResponseBody(HttpResponse response)
        {
            response.Body.Seek(0, SeekOrigin.Begin);
            var bodyText = await new StreamReader(response.Body).ReadToEndAsync();

            response.Body.Seek(0, SeekOrigin.Begin);

            return bodyText;
        }

        private string RedactSensitiveData(string text)
        {
            return text.Replace("sensitiveData", "REDACTED");
        }
    }
}
