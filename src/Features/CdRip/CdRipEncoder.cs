namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// Encodes ripped tracks to MP3 or FLAC.
/// </summary>
public static class CdRipEncoder
{
    /// <summary>
    /// The constant bitrates lame's -b takes for MPEG-1 layer III, in kbit/s.
    /// </summary>
    public static IReadOnlyList<int> Mp3Bitrates { get; } = [32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320];
}
