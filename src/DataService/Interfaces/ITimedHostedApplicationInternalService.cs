/*
 * Declares the StartAsync and StopAsync pair of a timed internal application service, each taking
 * a CancellationToken.
 */
namespace MelsaNix.DataService.Interfaces;

public interface ITimedHostedApplicationInternalService
{
    Task StopAsync(CancellationToken stoppingToken);
    Task StartAsync(CancellationToken stoppingToken);
}
