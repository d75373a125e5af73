using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UsbImport;

/// <summary>
/// Copies audio from the player's drive into the sources folder and refreshes only those tracks.
/// Counting runs once ahead of the copy, so the status bar can be determinate; the copy itself is
/// required to leave the device usable at the end, and to resume where it stopped when tracks are
/// already there.
/// </summary>
public interface IUsbImportService
{
    /// <summary>
    /// Counts what a copy would bring in, and everything underneath it, without writing anything.
    /// </summary>
    /// <param name="sourcePath">The player's drive.</param>
    /// <param name="folder">Where on it to copy from.</param>
    /// <param name="recursive">Whether folders underneath that folder count as well.</param>
    /// <returns>The scan, or null when the drive could not be reached.</returns>
    UsbImportScan Scan(string sourcePath, TracksSourceFolder folder, bool recursive);

    /// <summary>
    /// Explains why nothing can be copied from here, if it cannot.
    /// </summary>
    /// <param name="sourcePath">The drive as given.</param>
    /// <param name="folder">Where on it to copy from.</param>
    /// <param name="recursive">Whether folders underneath that folder count as well; a source with
    /// none, directly and underneath, with sound in it has nothing to import either.</param>
    /// <returns>The caption, or null when there is something to import.</returns>
    string? SourceError(string sourcePath, TracksSourceFolder folder, bool recursive);

    /// <summary>
    /// Begins importing. Progress and completion are pushed through the status service, the same as
    /// the library scan.
    /// </summary>
    /// <param name="request">What to copy, where from, where to, and what counting found.</param>
    void Start(UsbImportRequest request);

    /// <summary>
    /// Asks the running import to stop between files. The device is left with what was copied so far,
    /// and the next import picks up from there since whatever is already there is left alone.
    /// </summary>
    void Stop();

    /// <summary>
    /// Blocks until the running import stops, or the timeout passes.
    /// </summary>
    /// <param name="timeout">How long to wait for the current file to finish.</param>
    void StopAndWait(TimeSpan timeout);

    /// <summary>
    /// Gathers the state of the import for display, whether or not one is running.
    /// </summary>
    /// <returns>The field of the status fragment, which carries no message.</returns>
    StatusViewModel_UsbImport GetStatus();

    /// <summary>
    /// Whether an import is running.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// What the running import was asked to do, so a second page can say it is already under way rather
    /// than retype it.
    /// </summary>
    UsbImportRequest? RunningRequest { get; }
}
