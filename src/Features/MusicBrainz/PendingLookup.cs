namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// A release lookup waiting for the user's choice: the candidates shown, the track's tags at the
/// time and the track's id.
/// </summary>
public class PendingLookup
{
    public List<ReleaseCandidate> Candidates { get; set; } = [];

    public TagSnapshot Snapshot { get; set; } = new();

    public Guid TrackId { get; set; }

    public DateTime Created { get; set; } = DateTime.UtcNow;
}
