using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UsbExport;

/// <summary>
/// What should happen to a track on its way to the device, beyond what the player config allows.
/// </summary>
public enum UsbExportAction
{
    /// <summary>
    /// Copy the file unchanged.
    /// </summary>
    Copy,

    /// <summary>
    /// Transcode it before writing.
    /// </summary>
    Convert,

    /// <summary>
    /// Leave it off the device because conversion was asked for and the file is too far from a bitrate
    /// the format carries.
    /// </summary>
    Skip
}

/// <summary>
/// Copies library audio to and from the player's drive, and keeps a snapshot of the tracks on the
/// device for the comparison page to show.
/// </summary>
/// <remarks>
/// A transfer walks the player's music tree and the library together, so what ends up beside a track
/// can be written at the same time, and what ends up on its own at the end can be counted once. A
/// copy interrupted at its end leaves a readable file: player firmware only takes a tag it finds
/// whole, and the library keeps every sidecar beside its track.
/// </remarks>
public interface IUsbExportService
{
    /// <summary>
    /// Reports whether something is running.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// What the running transfer was begun with, so a click on its device does not start it twice.
    /// </summary>
    UsbExportRequest? RunningRequest { get; }

    /// <summary>
    /// Decides what copying the library would do, without writing anything.
    /// </summary>
    /// <param name="request">What is being left on the device and what would be done to it.</param>
    /// <param name="cancellationToken">Stops the decisions early.</param>
    /// <returns>The decisions behind the plan's counts.</returns>
    UsbExportPlan Plan(UsbExportRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a transfer in the background. What it is to do is decided here, while the library is
    /// still settled, so what ends up on the device is the library as it is asked rather than however
    /// the library has changed while the player is still writing.
    /// </summary>
    /// <param name="request">What is being left on the device and what would be done to it.</param>
    /// <param name="deletesToConfirm">How many tracks on the device are no longer in the library, which
    /// decides whether the last page asks about them before it begins.</param>
    /// <returns>False when one is already running.</returns>
    bool TryStart(UsbExportRequest request, out int deletesToConfirm);

    /// <summary>
    /// Asks the running transfer to stop between tracks.
    /// </summary>
    void Stop();

    /// <summary>
    /// Waits for the running transfer to stop, or for the timeout to pass.
    /// </summary>
    /// <param name="timeout">How long to wait. The service gives up rather than holding
    /// the application's shutdown forever.</param>
    void StopAndWait(TimeSpan timeout);

    /// <summary>
    /// Tells the fragment where the running transfer has got to.
    /// </summary>
    StatusViewModel_UsbExport GetStatus();
}
