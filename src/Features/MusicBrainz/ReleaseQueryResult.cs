namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// The releases a search found, best first, and how many it found in all.
/// </summary>
public class ReleaseQueryResult
{
    public int Count { get; set; }

    public List<ReleaseCandidate> Candidates { get; set; } = [];
}
