using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Background;

public class LaunchRequestService : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[playback]");

    public Task StopAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[playback]");
}
