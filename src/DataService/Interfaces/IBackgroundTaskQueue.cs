/*
 * Declares a queue of work items, each a function from a CancellationToken to a Task.
 */
namespace MelsaNix.DataService.Interfaces
{
    public interface IBackgroundTaskQueue
    {
        void QueueBackgroundWorkItem(Func<CancellationToken, Task> workItem);

        Task<Func<CancellationToken, Task>> DequeueAsync(
            CancellationToken cancellationToken);
    }
}
