using LorsaLio.LocalSound.Features.MusicBrainz;

namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// A rip being prepared in the popup: the drive and its tracks, the album's data as typed (numbers
/// too), the cover, and the releases the last lookup found.
/// </summary>
public class CdRipDraft
{
    public string Key { get; set; } = "";

    public string DrivePath { get; set; } = "";

    public List<CdTrack> Tracks { get; set; } = [];

    public string AlbumArtist { get; set; } = "";

    public string Album { get; set; } = "";

    public string Genre { get; set; } = "";

    public string Year { get; set; } = "";

    public string DiscNumber { get; set; } = "";

    public string DiscCount { get; set; } = "";

    public string MusicBrainzReleaseId { get; set; } = "";

    public byte[]? Cover { get; set; }

    public List<ReleaseDetail> Releases { get; set; } = [];
}
