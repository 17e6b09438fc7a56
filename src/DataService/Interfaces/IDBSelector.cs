/*
 * Declares generic data access keyed by a databaseChoice string, so each query, tracked change or
 * save names the database it applies to.
 */
using Microsoft.EntityFrameworkCore;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IDBSelector 
    {
        IQueryable<T> Query<T>(string databaseChoice) where T : class;
        void Add<T>(string databaseChoice, T entity) where T : class;
        void AddRange<T>(string databaseChoice, IEnumerable<T> entities) where T : class;
        Task AddRangeAsync<T>(string databaseChoice, IEnumerable<T> entities) where T : class;
        void Update<T>(string databaseChoice, T entity) where T : class;
        void Remove<T>(string databaseChoice, T entity) where T : class;
        void RemoveRange<T>(string databaseChoice, IEnumerable<T> entities) where T : class;

        /// <summary>
        /// Save calls also take databaseChoice and return an int. One form is asynchronous and the
        /// other synchronous.
        /// </summary>
        Task<int> SaveChangesAsync(string databaseChoice);
        int SaveChanges(string databaseChoice);

       

        /// <summary>
        /// Declares both synchronous and asynchronous disposal.
        /// </summary>
        void Dispose();
        ValueTask DisposeAsync();
    }
}
