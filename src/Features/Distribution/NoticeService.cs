using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Distribution;

public class NoticeService : IHostedService
{
    // [settings] gives it its work; until then it starts and stops with nothing to do.
    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
