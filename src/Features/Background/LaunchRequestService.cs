using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Player;
using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// Plays the files this instance was started with, then those every later launch hands over, and
/// brings the window to front for each launch.
/// </summary>
public class LaunchRequestService(IAppWindow appWindow, ILibraryService libraryService, IPlayerService playerService,
    ILogger<LaunchRequestService> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Task.Yield();
        Play(Program.LaunchTargets);
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                (string startupId, string[] arguments) = await SingleInstance.ReceiveAsync(stoppingToken);
                appWindow.BringToFront(startupId);
                Play(arguments);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            catch (IOException ex)
            {
                logger.LogWarning("A second launch's handover failed: {Error}", ex.Message);
            }
        }
    }

    /// <summary>
    /// The files join the end of the play queue as loose tracks, and the first of them plays.
    /// </summary>
    private void Play(IEnumerable<string> paths)
    {
        List<Track> tracks = paths.Where(File.Exists).Select(path => Track.FromFile(new FileInfo(path), null)).ToList();
        if (tracks.Count == 0)
        {
            return;
        }

        // The queue stays the same object, as the Play queue page shows it.
        PlayQueue queue = libraryService.PlayQueue;
        queue.Tracks = [.. queue.Tracks, .. tracks];
        libraryService.CurrentPlayQueueIndex = queue.Tracks.Count - tracks.Count;
        libraryService.ReShufflePlayQueue();
        libraryService.SavePlayQueue();
        libraryService.RefreshPlayQueueView();
        playerService.PlayCurrentQueueTrack();
    }
}
