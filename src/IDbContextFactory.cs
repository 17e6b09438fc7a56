using Microsoft.EntityFrameworkCore;


/// <summary>
/// Gives a DbContext picked by a database choice string, so one caller can reach more than one
/// store.
/// </summary>
public interface IDbContextFactory
{
    DbContext GetContext(string databaseChoice);
}
