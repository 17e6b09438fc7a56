/*
 * Issues HS256-signed JWTs that carry a user name and a role, using a key and a lifetime read from
 * the jwtConfig section at construction. GenerateToken first looks the user up by name and
 * password and throws when no row matches. RefreshJWT issues a token with the same lifetime, saves
 * it as an active row in the token table, and only then returns it. ExpireJWT returns a token
 * valid for five seconds and does not record it. All three methods use the same issuer, audience
 * and claims, and every database call goes through the selector against the globally selected
 * database.
 */
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using static MelsaNix.Source_Files.Global;

namespace MelsaNix.Models
{
    public class JwtService
    {
        private IDBSelector dBSelector;
        private readonly IConfiguration config;
        public string SecretKey { get; set; }
        public int TokenDuration { get; set; }

        public JwtService(IConfiguration _config, IDBSelector _dBSelector)
        {
            config = _config;
            dBSelector = _dBSelector;
            SecretKey = config.GetSection("jwtConfig").GetSection("Key").Value;
            // Duration is in minutes; for example 60 makes the tokens from GenerateToken and
            // RefreshJWT expire 60 minutes after issue. int.Parse throws when the value is missing
            // or not an integer, so construction fails.
            TokenDuration = int.Parse(config.GetSection("jwtConfig").GetSection("Duration").Value);
        }

        /// <summary>
        /// Issues a token like GenerateToken does, but without a password check, and stores it
        /// before returning it.
        /// </summary>
        public async Task<string> RefreshJWT(string username, string rolename)
        {
            var appUser = await dBSelector.Query<DataAccess.Tables.tbleportalusers>(SelectedDatabase)
                                          .Where(a => (a.username.ToLower() == username.ToLower()))
                                          .FirstOrDefaultAsync();

            // The key bytes are the UTF-8 encoding of the configured string; signatures verify
            // only against the same key.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SecretKey));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            // The name claim is the username and the role claim is rolename, exactly as the caller
            // passed them.
            var claims = new[]
            {
            new Claim(ClaimTypes.NameIdentifier, username),
            new Claim(ClaimTypes.Role, rolename),
        };


            // Issuer and audience are both the fixed loopback address, so whatever validates the
            // token must expect that value.
            var jwtToken = new JwtSecurityToken(
                issuer: "http://127.0.0.1",
                audience: "http://127.0.0.1",
                claims: claims,
                notBefore: null,
                expires: DateTime.Now.AddMinutes(TokenDuration),
                signingCredentials: credentials
            );
            // Records the serialized token against the user, marked active, with the local issue
            // time.
            var issuedJwt = new DataAccess.Tables.tblblocklistedJwtTokens
            {
                token_id = 0,
                used_by = username,
                is_active = true,
                jwt = new JwtSecurityTokenHandler().WriteToken(jwtToken),
                timestamp = DateTime.Now,

            };

            // The row is written only by SaveChangesAsync; if that call throws, the method returns
            // no token.
            dBSelector.Add(SelectedDatabase, issuedJwt);
            await dBSelector.SaveChangesAsync(SelectedDatabase);

            // Serializes the same token object that was stored, giving the compact
            // header.payload.signature form.
            return new JwtSecurityTokenHandler().WriteToken(jwtToken);


        }
        /// <summary>
        /// Builds the same claims as the other methods, but the token lives only five seconds.
        /// </summary>
        public async Task<string> ExpireJWT(string username, string rolename)
        {
            var appUser = await dBSelector.Query<DataAccess.Tables.tbleportalusers>(SelectedDatabase)
                                          .Where(a => (a.username.ToLower() == username.ToLower()))
                                          .FirstOrDefaultAsync();

            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SecretKey));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new[]
            {
            new Claim(ClaimTypes.NameIdentifier, username),
            new Claim(ClaimTypes.Role, rolename),
        };


            // The lifetime is fixed at five seconds after creation and ignores TokenDuration.
            var jwtToken = new JwtSecurityToken(
                issuer: "http://127.0.0.1",
                audience: "http://127.0.0.1",
                claims: claims,
                notBefore: null,
                expires: DateTime.Now.AddSeconds(5),
                signingCredentials: credentials
            );

            // Unlike RefreshJWT, this token is not saved to the token table.
            return new JwtSecurityTokenHandler().WriteToken(jwtToken);


        }
        /// <summary>
        /// Returns a token only when a user row matches; otherwise it throws.
        /// </summary>
        public async Task<string> GenerateToken(string username, string password, string rolename)
        {

            byte[] passwordBytes = System.Text.Encoding.ASCII.GetBytes(password);
            // User names match without regard to case because both sides pass through ToLower; for
            // example "Alice" matches a stored "alice".
            var appUser = await dBSelector.Query<DataAccess.Tables.tbleportalusers>(SelectedDatabase)
                                          .Where(a => (a.username.ToLower() == username.ToLower() && a.password == passwordBytes))
                                          .FirstOrDefaultAsync();

            // With no matching row, an AccessViolationException with a generic message is thrown,
            // so callers must catch it to treat the login as failed.
            if (appUser == null)
            {

                throw new AccessViolationException("Something went wrong");
            }

            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SecretKey));
            var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new[]
            {
            new Claim(ClaimTypes.NameIdentifier, username),
            new Claim(ClaimTypes.Role, rolename),
        };

            // The expiry is DateTime.Now plus TokenDuration minutes, the same as in RefreshJWT.
            var jwtToken = new JwtSecurityToken(
                issuer: "http://127.0.0.1",
                audience: "http://127.0.0.1",
                claims: claims,
                notBefore: null,
                expires: DateTime.Now.AddMinutes(TokenDuration),
                signingCredentials: credentials
            );
            return new JwtSecurityTokenHandler().WriteToken(jwtToken);


        }
    }
}
