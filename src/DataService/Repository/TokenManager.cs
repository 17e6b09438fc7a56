using MelsaNix.DataService.Interfaces;

namespace MelsaNix.DataService.Repository
{
    /// <summary>
    /// Checks the bearer token of the current request; a request without a token passes, for the
    /// sign-in routes.
    /// </summary>
    public class TokenManager : ITokenManager
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IUserManagementRepository _userManagementRepository;

        public TokenManager(IHttpContextAccessor httpContextAccessor, IUserManagementRepository userManagementRepository)
        {
            _httpContextAccessor = httpContextAccessor;
            _userManagementRepository = userManagementRepository;
        }

        public async Task<bool> IsCurrentValidToken()
        {
            var request = _httpContextAccessor.HttpContext!.Request;
            string? token = request.Headers.Authorization.FirstOrDefault();
            return string.IsNullOrEmpty(token) || await _userManagementRepository.Validaterequest(token);
        }
    }
}
