/*
 * Declares the StartAsync and StopAsync pair of a timed application-backup service, each taking a
 * CancellationToken.
 */
namespace MelsaNix.DataService.Interfaces;

public interface ITimedHostedApplicationBackupService
{
    Task StopAsync(CancellationToken stoppingToken);
    Task StartAsync(CancellationToken stoppingToken);
}
