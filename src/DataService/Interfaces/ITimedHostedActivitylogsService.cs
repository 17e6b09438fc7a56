/*
 * Declares the StartAsync and StopAsync pair of a timed activity-logs service, each taking a
 * CancellationToken.
 */
namespace MelsaNix.DataService.Interfaces;

public interface ITimedHostedActivitylogsService
{
    Task StopAsync(CancellationToken stoppingToken);
    Task StartAsync(CancellationToken stoppingToken);
}
