using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Background
{
  /// <summary>Hands the generic host over to its own event loop.</summary>
  public class PhotinoHostLifetime : IHostLifetime
  {
    /// <summary>
    /// Both complete immediately, so no console signal starts or stops the host.
    /// </summary>
    public async Task WaitForStartAsync(CancellationToken cancellationToken)
    {
      await Task.CompletedTask;
    }
    public async Task StopAsync(CancellationToken cancellationToken)
    {
      await Task.CompletedTask;
    }
  }
}
