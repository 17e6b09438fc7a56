using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataAccess.Context
{
    /// <summary>
    /// Represents a wrapper around the database context.
    /// </summary>
    /// <remarks>
    /// This class implements the IDisposable and IAsyncDisposable interfaces,
    /// allowing the context to be properly disposed either synchronously or asynchronously.
    /// </remarks>
    public class DbContextWrapper : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The wrapper owns the context: disposing the wrapper disposes it. Both dispose paths
        /// tolerate a null Context.
        /// </summary>
        public DbContext? Context { get; }

        public DbContextWrapper(DbContext context)
        {
            Context = context;
        }

        public void Dispose()
        {
            Context?.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            if (Context != null)
            {
                await Context.DisposeAsync();
            }
        }
    }
}
