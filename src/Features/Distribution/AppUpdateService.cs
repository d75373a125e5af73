using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;
using Velopack;
using Velopack.Sources;

namespace LorsaLio.LocalSound.Features.Distribution;

/// <summary>
/// Checks for, downloads and applies updates of an installed app: Velopack's UpdateManager at
/// LocalSoundOptions.UpdateUrl, the user asked through IUpdatePrompt. Where the app is not installed
/// through Velopack nothing is checked.
/// </summary>
public class AppUpdateService(IOptions<LocalSoundOptions> options, IUserSettingsService userSettingsService, IUpdatePrompt updatePrompt,
    InstallIdentityService installIdentity, IMultiLanguageService multiLanguageService, ILogger<AppUpdateService> logger)
{
    private int _begun;

    /// <summary>
    /// True only where Velopack installed the app, so it can update itself.
    /// </summary>
    public bool CanCheckForUpdates => _installed.Value;

    private readonly Lazy<bool> _installed = new(() =>
    {
        try
        {
            return new UpdateManager(options.Value.UpdateUrl).IsInstalled;
        }
        catch (Exception ex)
        {
            // Not run by Velopack's installer (a development build, a test): no updates.
            logger.LogDebug("No update manager: {Error}", ex.Message);
            return false;
        }
    });

    /// <summary>
    /// Called once the window shows its content: checks in the background when the user lets it.
    /// </summary>
    public void Begin()
    {
        if (Interlocked.Exchange(ref _begun, 1) == 0 && userSettingsService.UserSettings.AutomaticallyCheckForUpdates && CanCheckForUpdates)
        {
            _ = Task.Run(CheckAsync);
        }
    }

    private async Task CheckAsync()
    {
        try
        {
            UpdateManager manager = CreateManager();
            UpdateInfo? update = await manager.CheckForUpdatesAsync();
            string? version = update?.TargetFullRelease.Version.ToString();
            if (update == null || version == userSettingsService.UserSettings.DismissedUpdateVersion)
            {
                return;
            }

            await manager.DownloadUpdatesAsync(update);
            bool? restart = updatePrompt.AskToRestart(multiLanguageService.GetValue("update/title"),
                multiLanguageService.GetValue("update/restart", version!));
            if (restart == true)
            {
                manager.ApplyUpdatesAndRestart(update.TargetFullRelease);
            }
            else if (restart == false)
            {
                // Declined: this version is not offered again.
                userSettingsService.UserSettings.DismissedUpdateVersion = version;
                userSettingsService.Save();
            }
            else
            {
                // No answer: the downloaded update is applied once the app exits.
                manager.WaitExitThenApplyUpdates(update.TargetFullRelease, silent: true, restart: false);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning("The update check failed: {Error}", ex.Message);
        }
    }

    private UpdateManager CreateManager() =>
        new(new SimpleWebSource(options.Value.UpdateUrl, new IdentifyingDownloader(installIdentity.Id)));

    /// <summary>
    /// Velopack's downloader with the install identity on every request.
    /// </summary>
    private class IdentifyingDownloader(string installId) : HttpClientFileDownloader
    {
        protected override HttpClient CreateHttpClient(IDictionary<string, string>? headers, double timeout)
        {
            HttpClient client = base.CreateHttpClient(headers, timeout);
            client.DefaultRequestHeaders.Add(InstallIdentityService.HeaderName, installId);
            return client;
        }
    }
}
