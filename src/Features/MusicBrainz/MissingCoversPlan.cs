namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// The albums whose tracks show no cover, one per folder, each with the verdict of the run that
/// searched it (none before).
/// </summary>
public class MissingCoversPlan
{
    public List<MissingCoverAlbum> Albums { get; set; } = [];

    public int Count(CoverSearchOutcome outcome) => Albums.Count(album => album.Outcome == outcome);
}

/// <summary>
/// An album folder without a cover, searched by its release id or by its title and artist.
/// </summary>
public class MissingCoverAlbum
{
    public string Folder { get; set; } = "";

    public string Album { get; set; } = "";

    public string Artist { get; set; } = "";

    public string ReleaseId { get; set; } = "";

    /// <summary>
    /// The folder's track whose folder gets the cover.
    /// </summary>
    public Guid TrackId { get; set; }

    public CoverSearchOutcome? Outcome { get; set; }
}
