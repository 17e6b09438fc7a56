using MelsaNix.DataAccess.Context;
using MelsaNix.DataAccess.CustomException;
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataService.Repository;
using MelsaNix.Source_Files;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using System.Text;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;
// The settings that the settings jobs write into the settings folder win over the bundled ones.
configuration.AddJsonFile(Path.Combine(OperatingSystem.IsLinux() ? Global.linuxappSettingsPath : Global.windowsappSettingsPath, "appsettings.json"), optional: true);

// The code writes local times everywhere.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
// Unset means "postgres". This name picks both the connection string below and whether the scripts
// run at start.
Global.SelectedDatabase = configuration["Locations:SelectedDatabase"] ?? "postgres";
// Both strings are registered whatever is selected. A missing setting is stored as null; the !
// only quiets the compiler.
DbContextFactory.SetConnectionString(new Dictionary<string, string>
{
    ["postgres"] = configuration["Locations:PostgreSqlConnectionString"]!,
    ["mssql"] = configuration["Locations:SqlServerConnection"]!,
});

var services = builder.Services;
services.AddHttpContextAccessor();
// This context always uses Npgsql, whatever database is selected. The repositories shown take
// their context from DbContextFactory instead.
services.AddDbContext<AMPWebApiContext>(o => o.UseNpgsql(configuration["Locations:PostgreSqlConnectionString"]));
services.AddScoped<IDbContextFactory, DbContextFactory>();
services.AddScoped<IDBSelector, DBSelectorRepository>();
services.AddScoped<IUtilitiesRepository, UtilitiesRepository>();
services.AddScoped<IUserManagementRepository, UserManagementRepository>();
services.AddScoped<IAuthenticationRepository, AuthenticationRepository>();
services.AddScoped<ISummaryDetailsRepository, SummaryDetailsRepository>();
services.AddScoped<IAlertRepository, AlertRepository>();
services.AddScoped<ILogentryRepository, LogentryRepository>();
services.AddScoped<ISystemRepository, SystemRepository>();
services.AddScoped<IGroupHeaderRepository, GroupHeaderRepository>();
services.AddScoped<IReportRepository, ReportRepository>();
services.AddScoped<ILogRepository, LogRepository>();
services.AddScoped<IDiscoverRepository, DiscoverRepository>();
services.AddScoped<IActiveDirectoryService, ActiveDirectoryRepository>();
services.AddScoped<IBootRepository, BootRepository>();
services.AddScoped<IPowerRepository, PowerRepository>();
services.AddScoped<IDefaultRepository, DefaultRepository>();
services.AddScoped<ITokenManager, TokenManager>();
services.AddScoped<IBootToBIOSRepository, BootToBIOSRepository>();
services.AddScoped<IKVMRedirectionRepository, KVMRedirectionRepository>();
services.AddScoped<IFirmwareRepository, FirmwareRepository>();
services.AddScoped<ISoftwareRepository, SoftwareRepository>();
services.AddScoped<IUSBRedirectionRepository, USBRedirectionRepository>();
services.AddScoped<ITextRedirectionRepository, TextRedirectionRepository>();
services.AddScoped<IBootToTextImageRepository, BootToTextImageRepository>();
services.AddTransient<TokenManagerMiddleware>();
services.AddHostedService<DumpPreventionService>();
services.AddSignalR();
services.AddControllers().AddNewtonsoftJson();
// Tokens must carry exactly this issuer and audience. The signing key is jwtConfig:Key as UTF-8
// bytes, and a missing key throws when these options are first built.
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o => o.TokenValidationParameters = new TokenValidationParameters
{
    ValidIssuer = "http://127.0.0.1",
    ValidAudience = "http://127.0.0.1",
    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configuration["jwtConfig:Key"]!)),
});

var app = builder.Build();

// The database scripts, in the order of their numbers, are written to be applied again at every start.
if (Global.SelectedDatabase == "postgres")
{
    using var connection = new NpgsqlConnection(configuration["Locations:PostgreSqlConnectionString"]);
    connection.Open();
    // Names must start with a number and "_", sorted as numbers, so 2_a.sql runs before 10_b.sql.
    // Any other .sql name makes int.Parse throw, and start-up stops.
    foreach (var script in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Scripts"), "*.sql").OrderBy(f => int.Parse(Path.GetFileName(f).Split('_')[0])))
    {
        // Each file runs as one command. A failing script throws before app.Run, so the API never
        // starts serving.
        new NpgsqlCommand(File.ReadAllText(script), connection).ExecuteNonQuery();
    }
}

// The exception middleware goes first so it wraps the token middleware and everything after it.
// Authentication must precede authorization.
app.UseMiddleware<ExceptionHandlingMiddleware>();
app.UseMiddleware<TokenManagerMiddleware>();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapHub<NotifyHub>("/notifyhub");
app.Run();

public partial class Program { }
