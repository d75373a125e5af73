namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// Encodes ripped tracks to MP3 or FLAC.
/// </summary>
public static class CdRipEncoder
{
    public static IReadOnlyList<int> Mp3Bitrates => throw new NotImplementedException("[rip]");
}
