/*
 * Extends IOptions with an Update call that applies changes to the options value through an
 * Action.
 */
using Microsoft.Extensions.Options;

public interface IWritableOptions<out T> : IOptions<T> where T : class, new()
{
    void Update(Action<T> applyChanges);
}
