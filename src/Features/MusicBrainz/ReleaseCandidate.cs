namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// One release of a search, as the release candidates list shows it.
/// </summary>
public class ReleaseCandidate
{
    public string Id { get; set; } = "";

    public string ReleaseGroupId { get; set; } = "";

    public string Title { get; set; } = "";

    public string Artist { get; set; } = "";

    /// <summary>
    /// The release date as MusicBrainz gives it: yyyy, yyyy-mm or yyyy-mm-dd, or empty.
    /// </summary>
    public string Date { get; set; } = "";

    public string Country { get; set; } = "";

    /// <summary>
    /// The media, e.g. "2×CD".
    /// </summary>
    public string Format { get; set; } = "";

    public int TrackCount { get; set; }

    /// <summary>
    /// The search's score, 0 to 100.
    /// </summary>
    public int Score { get; set; }
}
