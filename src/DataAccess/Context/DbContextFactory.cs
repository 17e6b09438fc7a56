/*
 * Hands out database contexts by a choice key, looked up in a static connection-string table that
 * SetConnectionString must fill before any context is built. GetContext caches one context per key
 * until Dispose runs.
 */
using MelsaNix.DataService.Interfaces;
using MelsaNix.DataService.Repository;
using Microsoft.EntityFrameworkCore;
namespace MelsaNix.DataAccess.Context
{
    /// <summary>
    /// Gives one context per database choice for the life of a request, so a transaction begun on
    /// it covers what IDBSelector writes: "postgres" gives AMPWebApiContext, "mssql" gives
    /// SqlServerDbContext. The contexts are disposed with the factory.
    /// </summary>
    public class DbContextFactory : IDbContextFactory, IDisposable
    {
        private readonly Dictionary<string, DbContext> created = new Dictionary<string, DbContext>();

        /// <summary>
        /// This table is shared by every factory instance. A key missing from it throws
        /// KeyNotFoundException in Create or GetContext.
        /// </summary>
        public static Dictionary<string,string> Connectionstring { get; set; }
        public static void SetConnectionString(Dictionary<string,string> connstr)
        {
            Connectionstring = connstr;
        }
        public AMPWebApiContext Create(string databaseChoice)
        {
            // Any non-empty key that GetContext does not treat as "mssql" ends up here and is
            // built for PostgreSQL through Npgsql. Each call returns a new context that is not
            // cached.
            if (!string.IsNullOrEmpty(databaseChoice))
            {
                string connstr= Connectionstring[databaseChoice];
                var builder = new DbContextOptionsBuilder<AMPWebApiContext>();
                builder.UseNpgsql(connstr);
                return new AMPWebApiContext(builder.Options);
            }
            else
            {
                throw new ArgumentNullException("ConnetionId");
            }
        }

        /// <summary>
        /// The system name is ignored. The selector is given this factory, so its contexts come
        /// from the same cache.
        /// </summary>
        IDBSelector IDbContextFactory.Create(string systemName) => new DBSelectorRepository(this);

        public DbContext GetContext(string databaseChoice)
        {
            if (!created.TryGetValue(databaseChoice, out var context))
            {
                // The cache key is the choice string itself, so a second "postgres" request
                // returns the first instance.
                context = databaseChoice == "mssql"
                    ? new SqlServerDbContext(new DbContextOptionsBuilder<SqlServerDbContext>().UseSqlServer(Connectionstring[databaseChoice]).Options)
                    : Create(databaseChoice);
                created[databaseChoice] = context;
            }
            return context;
        }

        public void Dispose()
        {
            foreach (var context in created.Values)
            {
                context.Dispose();
            }
            created.Clear();
        }
    }
}
