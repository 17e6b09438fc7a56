/*
 * Declares user, token and application-setting management: logging in with a password and
 * challenge, refreshing and expiring tokens, and maintaining portal users and their roles. It also
 * covers uploading settings files and configuring application backups. Most calls return a bool
 * flag, while lookups return nullable results.
 */
using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Net.Http;

namespace MelsaNix.DataService.Interfaces;

public interface IUserManagementRepository
{
    /// <summary>
    /// Takes the password with a challenge string, a JWT token and the client IP address, and its
    /// result may be null.
    /// </summary>
    public Task<Userinformation?> UserInformation(string username,string session_id, string password, string jwttoken, System.Net.IPAddress iPAddress, string challenge);

    /// <summary>
    /// Receives uploaded files together with the chosen database, server name, authentication
    /// instance and credentials.
    /// </summary>
    public Task<bool> UpdateAppsetting(List< IFormFile> files, string selectedDatabase, string serverName, string selectedAuthInstance,string username, string password);
    public Task<bool> UploadAppdata(IFormFile formFile);
    public Task<bool> UploadAppdataWindows(IFormFile formFile);

    public Task<string?> RefreshToken(string username, string token);
    public Task<bool> ExpireToken(string username);
    public Task<bool> VerifyDatabaseAsync();
    /// <summary>
    /// Takes the token as StringValues, the type ASP.NET Core uses for header values.
    /// </summary>
    public Task<bool> Validaterequest(StringValues token);
    public Task<bool> ModifyAppsettings();

    public Task<bool> AddSessionid(string sessionid);
    public Task<bool> CheckAppsettings();
    public Task<bool> SetApplicationBackup(string interval, string backupName,bool is_active);
    public Task<string?> VerifyUserInformation(string username,string password, string challenge);

    public Task<List<Userinformation>> GetPortalusers(string username);

    /// <summary>
    /// Takes the current, new and confirmation passwords together with a salt and a challenge.
    /// </summary>
    public Task<bool> updateCurrentUser(int userid, string loggedinusername, string username, string email, string password, string currentpassword,string confirmpassword,string salt, string challenge);
    public Task<bool> UpdatePortalUser(tbleportalusers tbleportalusers);

    public Task<bool> DeletePortalUser(tbleportalusers tbleportalusers);
    public Task<tbleportalusers> GetCurrentUser(string username);

    /// <summary>
    /// CreateUser and CreatePortalUser share one signature, each taking a salt with the password.
    /// </summary>
    public Task<bool> CreateUser(string username, string password, string email, string usertype, string salt);
    public Task<bool> CreatePortalUser(string username, string password, string email, string usertype, string salt);

    public Task<bool> Userexists();
    public Task<List<tblportalusersroles>?> GetUserroles();
    public Task<bool> ApplicationBackup(string username);
    public Task<bool> Verifycurrentpassword(string username, string challenge, string password);
    public Task<bool> UpdateuserPassword(int userid, string loggedinusername, string username, string email, string password, string salt);
    public Task<bool> Updateemail(string username, string email);
    public Task<CryptoInfo?> ValidatePortalUser(string username, string condition);
    public Task<CryptoInfo?> ValidateLoginUser(string username);
    public Task<string?> ValidateAdminUser(string username);
    public Task<string?> GetServerUser();
    public Task<List<SQLInstances>?> GetLocalSqlInstancesAsync();
}
