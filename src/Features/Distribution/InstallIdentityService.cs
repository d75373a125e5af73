using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Distribution;

public class InstallIdentityService : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[settings]");

    public Task StopAsync(CancellationToken cancellationToken) => throw new NotImplementedException("[settings]");
}
