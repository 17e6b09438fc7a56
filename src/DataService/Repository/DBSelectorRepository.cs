/*
 * Keeps one Entity Framework DbContext per database choice string and sends every generic query
 * and change through it. GetOrCreateContext asks the factory for a context the first time a choice
 * appears and reuses it after that. Changes staged by Add, Update or Remove therefore stay pending
 * until SaveChanges or SaveChangesAsync is called with the same choice. Disposing the repository
 * disposes every cached context through its DbContextWrapper.
 */
using MelsaNix.DataService.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataService.Repository
{

    public partial class DBSelectorRepository : IDBSelector, IDisposable, IAsyncDisposable
    {
        private readonly IDbContextFactory _contextFactory;
        /// <summary>
        /// Searched linearly by exact, case-sensitive string match, so choices that differ only in
        /// case get separate contexts.
        /// </summary>
        private readonly List<DbContextWrapper> _contextWrappers = new List<DbContextWrapper>();

        public DBSelectorRepository(IDbContextFactory contextFactory)
        {
            _contextFactory = contextFactory;
        }
        private DbContext GetOrCreateContext(string databaseChoice)
        {
            var wrapper = _contextWrappers.FirstOrDefault(w => w.DatabaseChoice == databaseChoice);
            if (wrapper != null)
            {
                return wrapper.Context;
            }

            var context = _contextFactory.GetContext(databaseChoice);
            _contextWrappers.Add(new DbContextWrapper(databaseChoice, context));

            return context;
        }

        public IQueryable<T> Query<T>(string databaseChoice) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            // Returns the set without running it; the query executes on the cached context when
            // the caller enumerates it.
            return context.Set<T>();
        }

        public void Add<T>(string databaseChoice, T entity) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            context.Set<T>().Add(entity);
        }

        public void AddRange<T>(string databaseChoice, IEnumerable<T> entities) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            context.Set<T>().AddRange(entities);
        }

        /// <summary>
        /// Unlike AddRange, this saves right away, which also commits any other changes already
        /// pending on the same context.
        /// </summary>
        public async Task AddRangeAsync<T>(string databaseChoice, IEnumerable<T> entities) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            await context.Set<T>().AddRangeAsync(entities);
            await context.SaveChangesAsync();
        }

        public void Update<T>(string databaseChoice, T entity) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            context.Set<T>().Update(entity);
        }

        public void Remove<T>(string databaseChoice, T entity) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            context.Set<T>().Remove(entity);
        }

        public void RemoveRange<T>(string databaseChoice, IEnumerable<T> entities) where T : class
        {
            var context = GetOrCreateContext(databaseChoice);
            context.Set<T>().RemoveRange(entities);
        }

        public async Task<int> SaveChangesAsync(string databaseChoice)
        {
            var context = GetOrCreateContext(databaseChoice);
            return await context.SaveChangesAsync();
        }

        public int SaveChanges(string databaseChoice)
        {
            var context = GetOrCreateContext(databaseChoice);
            return context.SaveChanges();
        }

        public void Dispose()
        {
            foreach (var wrapper in _contextWrappers)
            {
                wrapper.Dispose(); 
            }

            // Clearing the list means a later call gets fresh contexts from the factory instead of
            // disposed ones.
            _contextWrappers.Clear();
        }

        public async ValueTask DisposeAsync()
        {
            foreach (var wrapper in _contextWrappers)
            {
                await wrapper.DisposeAsync(); 
            }

            _contextWrappers.Clear();
        }
    }

    public class DbContextWrapper : IDisposable, IAsyncDisposable
    {
        public string DatabaseChoice { get; }
        public DbContext Context { get; }

        public DbContextWrapper(string databaseChoice, DbContext context)
        {
            DatabaseChoice = databaseChoice;
            Context = context;
        }

        public void Dispose()
        {
            Context.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            await Context.DisposeAsync();
        }
    }
}
