using System.Security.Cryptography;
using System.Text;

namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// An audio CD's table of contents: the offset of each track from the first track number on and of
/// the lead-out, in frames of 1/75 s counted from the start of the 150-frame lead-in.
/// </summary>
public class CdToc(int firstTrack, IReadOnlyList<int> trackOffsets, int leadOut)
{
    public const int FramesPerSecond = 75;

    public int FirstTrack => firstTrack;

    public int LastTrack => firstTrack + trackOffsets.Count - 1;

    public IReadOnlyList<int> TrackOffsets => trackOffsets;

    public int LeadOut => leadOut;

    /// <summary>
    /// The length of the track at an index of TrackOffsets.
    /// </summary>
    public double TrackSeconds(int index) =>
        ((index + 1 < trackOffsets.Count ? trackOffsets[index + 1] : leadOut) - trackOffsets[index]) / (double)FramesPerSecond;

    /// <summary>
    /// The MusicBrainz disc id: the SHA-1 of the first and last track numbers (two hex digits each),
    /// the lead-out and 99 track offsets (eight hex digits each, 0 past the last track), in base64
    /// with '.', '_' and '-' for '+', '/' and '='.
    /// </summary>
    public string MusicBrainzDiscId
    {
        get
        {
            var text = new StringBuilder($"{FirstTrack:X2}{LastTrack:X2}{LeadOut:X8}");
            for (int index = 0; index < 99; index++)
            {
                text.Append((index < trackOffsets.Count ? trackOffsets[index] : 0).ToString("X8"));
            }
            return Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(text.ToString()))).Replace('+', '.').Replace('/', '_').Replace('=', '-');
        }
    }
}
