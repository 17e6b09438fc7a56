using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataAccess.Context
{
    /// <summary>
    /// EF Core context listing every set the API queries; the parameterless constructor exists
    /// alongside the options one.
    /// </summary>
    public class AMPWebApiContext : DbContext
    {
        public AMPWebApiContext(DbContextOptions<AMPWebApiContext> options) : base(options)
        {
        }

        public AMPWebApiContext()
        {
        }

        public DbSet<Scheme> authentication_scheme { get; set; }

        public DbSet<tblApplicationBackup> application_backup { get; set; }

        public DbSet<AuthenticatedUser> authenticated_user { get; set; }

        public DbSet<PowerstatesGroup> power_states { get; set; }

        public DbSet<tblDownloads> downloads { get; set; }

        public DbSet<tbleportalusers> portal_users { get; set; }

        public DbSet<tblPortalVersions> portal_versions { get; set; }

        public DbSet<tblportalusersroles> portal_users_roles { get; set; }

        public DbSet<tblDashAuthentication> dash_authentication { get; set; }

        public DbSet<tblexternalapp_status> externalapp_status { get; set; }

        /// <summary>
        /// Summarydetails and the other model types here are mapped from the Models namespace, not
        /// from Tables.
        /// </summary>
        public DbSet<Summarydetails> summarydetails { get; set; }

        public DbSet<tblDashSettings> dash_settings { get; set; }

        public DbSet<AdContent> addcontent { get; set; }

        public DbSet<Mastersearchcount> mastersearchcounts { get; set; }

        public DbSet<Systems> target_systems { get; set; }

        public DbSet<tblsystems> systems { get; set; }

        public DbSet<tblinventory> inventory { get; set; }

        public DbSet<tblSavedIPRanges> saved_ipranges { get; set; }

        public DbSet<tblGroupNames> group_names { get; set; }

        public DbSet<tblMasterGroupNames> master_group_names { get; set; }

        public DbSet<tblActivityLog> activity_log { get; set; }

        public DbSet<Events> events_tracking { get; set; }

        public DbSet<LogDetails> logDetails { get; set; }

        public DbSet<tblSoftwareImages> software_images { get; set; }

        public DbSet<tblMenuNames> menu_names { get; set; }

        public DbSet<tblMasterSeverity> master_severity { get; set; }

        public DbSet<tblSupportedPowerStates> supported_powerstate { get; set; }

        public DbSet<tblSoftwareImageCategory> software_image_category { get; set; }

        public DbSet<tblGroupSystems> group_systems { get; set; }

        public DbSet<tblMasterPowerstates> master_powerstates { get; set; }

        public DbSet<tblSystemCredentials> system_credential { get; set; }

        public DbSet<tblApplicationUsers> application_users { get; set; }

        public DbSet<tblValidsessions> valid_sessions { get; set; }

        public DbSet<tblinvalidLogins> invalid_logins { get; set; }

        public DbSet<tblblocklistedJwtTokens> blocklisted_jwt_tokens { get; set; }

        public DbSet<KeyValuePair> KeyValuePairs { get; set; }

        public DbSet<events_mast> events_mast { get; set; }

    }
}
