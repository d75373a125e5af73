namespace LorsaLio.LocalSound.Features.MusicBrainz;

/// <summary>
/// A cover search's verdict and, when found, the front cover with the release it is of.
/// </summary>
public class CoverSearchResult
{
    public CoverSearchOutcome Outcome { get; set; } = CoverSearchOutcome.NotFound;

    public byte[] Image { get; set; } = [];

    public string ReleaseId { get; set; } = "";

    public string ReleaseGroupId { get; set; } = "";

    public string Title { get; set; } = "";

    public string Artist { get; set; } = "";
}
