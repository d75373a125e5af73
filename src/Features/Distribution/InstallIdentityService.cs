using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// The identity of this installation: a random id made once and kept in the user folder, sent with
/// the update and news requests so the servers can tell installs apart without knowing the user.
/// </summary>
public class InstallIdentityService : IHostedService
{
    public const string FileName = "install-id";
    public const string HeaderName = "X-LocalSound-Install";

    private readonly object _gate = new();
    private string? _id;

    /// <summary>
    /// Read from the user folder, or made and written there the first time.
    /// </summary>
    public string Id
    {
        get
        {
            lock (_gate)
            {
                return _id ??= ReadOrCreate();
            }
        }
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _ = Id;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    private static string ReadOrCreate()
    {
        string path = Path.Combine(UserSettingsService.GetUserFolder(), FileName);
        if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out Guid stored))
        {
            return stored.ToString("N");
        }

        string id = Guid.NewGuid().ToString("N");
        File.WriteAllText(path, id);
        return id;
    }
}
