using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.Features.MusicBrainz;

public interface IMissingCoversService
{
    bool IsRunning { get; }
    MissingCoversPlan Plan();
    // false if it is already running
    bool Start();
    /// <summary>
    /// Only asks the run to stop; CancelAndWait below is the one that waits.
    /// </summary>
    void Cancel();
    // Cancel, and wait — up to timeout — for the run to let go of the library.
    // Called where a library that owes saves must close, and where the process ends.
    void CancelAndWait(TimeSpan timeout);
}
