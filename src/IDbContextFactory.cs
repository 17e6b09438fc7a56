using MelsaNix.DataService.Interfaces;
using Microsoft.EntityFrameworkCore;


/// <summary>
/// Gives a DbContext picked by a database choice string, so one caller can reach more than one
/// store.
/// </summary>
public interface IDbContextFactory
{
    DbContext GetContext(string databaseChoice);

    /// <summary>
    /// The data of a system: every system's data is in the one database, reached through this
    /// factory's contexts.
    /// </summary>
    IDBSelector Create(string systemName);
}
