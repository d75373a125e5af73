/*
 * On host stop, ends any running CD rip, USB import, USB export and missing-covers work in that
 * order, each given at most WorkTimeout, then closes the shared music-file writes with the same
 * bound, and only after all of that saves the user settings and, when a library is loaded, the
 * library. The services are looked up from the provider when stopping begins. Starting does
 * nothing.
 */
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.UsbExport;
using LorsaLio.LocalSound.Features.UsbImport;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// On the way out: stops the running work, waits for tag writes, and saves the settings and the
/// library.
/// </summary>
public class AppShutdownHostedService(IServiceProvider serviceProvider) : IHostedService
{
    /// <summary>
    /// The single bound handed to each of the five stop-and-wait calls below.
    /// </summary>
    private static readonly TimeSpan WorkTimeout = TimeSpan.FromSeconds(3);

    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    public Task StopAsync(CancellationToken cancellationToken)
    {
        var cdRipService = serviceProvider.GetRequiredService<ICdRipService>();
        if (cdRipService.IsRipping)
            cdRipService.StopAndWait(WorkTimeout);
        var usbImportService = serviceProvider.GetRequiredService<IUsbImportService>();
        if (usbImportService.IsRunning)
            usbImportService.StopAndWait(WorkTimeout);
        var usbExportService = serviceProvider.GetRequiredService<IUsbExportService>();
        if (usbExportService.IsRunning)
            usbExportService.StopAndWait(WorkTimeout);
        var missingCoversService = serviceProvider.GetRequiredService<IMissingCoversService>();
        if (missingCoversService.IsRunning)
            missingCoversService.CancelAndWait(WorkTimeout);
        // Comes after the jobs above are stopped and before the library is saved.
        MusicFileWrites.Shared.CloseAndWait(WorkTimeout);

        // Saved whether or not a library is loaded.
        serviceProvider.GetRequiredService<IUserSettingsService>().Save();
        var libraryService = serviceProvider.GetRequiredService<ILibraryService>();
        if (libraryService.HasLibrary)
            libraryService.SaveNow();
        return Task.CompletedTask;
    }
}
