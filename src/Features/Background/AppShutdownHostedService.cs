using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Background;

public class AppShutdownHostedService : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[start]");

    public Task StopAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[start]");
}
