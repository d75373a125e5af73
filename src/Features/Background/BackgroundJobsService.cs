using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Runs the background jobs one at a time, in the order they were added.
/// </summary>
public class BackgroundJobsService : IHostedService
{
    public void AddJob(BackgroundJob job) => throw new NotImplementedException("[library]");

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
