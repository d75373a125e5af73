// Stand-in for a computer's CD drive and the audio CD in it, which this machine lacks. A folder is
// the drive; a subfolder of WAV files in it is the disc, one file a track, in file name order. The
// disc's table of contents comes from the WAV lengths (frames of 1/75 s, after the 150-frame lead-in
// every CD has) and each track's audio from its file. LocalSound uses it only when the setting
// LocalSound:CdDriveStandInFolder names the drive's folder.
namespace CdDriveStandIn;

public sealed class StandInCdDrive(string folder)
{
    public const int LeadInFrames = 150;
    public const int FramesPerSecond = 75;

    public string Folder { get; } = folder;

    /// <summary>
    /// The disc in the drive: its first subfolder by name holding WAV files; null when the drive is empty.
    /// </summary>
    public string? DiscFolder => Directory.Exists(Folder)
        ? Directory.EnumerateDirectories(Folder).Order(StringComparer.Ordinal).FirstOrDefault(disc => TrackFiles(disc).Count > 0)
        : null;

    public bool HasAudioCd => DiscFolder != null;

    /// <summary>
    /// The disc's table of contents: the frame offset of each track (track 1 first) and of the
    /// lead-out; null when the drive is empty.
    /// </summary>
    public (int[] TrackOffsets, int LeadOut)? ReadToc()
    {
        if (DiscFolder is not { } disc)
        {
            return null;
        }

        var offsets = new List<int>();
        int offset = LeadInFrames;
        foreach (string file in TrackFiles(disc))
        {
            offsets.Add(offset);
            (long dataLength, int byteRate) = ReadWav(file);
            offset += (int)Math.Round(dataLength * (double)FramesPerSecond / byteRate);
        }
        return (offsets.ToArray(), offset);
    }

    /// <summary>
    /// The WAV file that holds a track's audio (tracks numbered from 1), as the drive reads it off the disc.
    /// </summary>
    public string TrackFile(int number) => TrackFiles(DiscFolder ?? throw new IOException("The drive is empty."))[number - 1];

    private static List<string> TrackFiles(string disc) =>
        Directory.EnumerateFiles(disc, "*.wav", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).Order(StringComparer.Ordinal).ToList();

    /// <summary>
    /// How many bytes the samples take and the bytes per second, from the RIFF chunks.
    /// </summary>
    private static (long DataLength, int ByteRate) ReadWav(string file)
    {
        using var reader = new BinaryReader(File.OpenRead(file));
        reader.BaseStream.Position = 12;
        int byteRate = 0;
        while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
        {
            string id = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
            long size = reader.ReadUInt32();
            long start = reader.BaseStream.Position;
            if (id == "fmt ")
            {
                reader.BaseStream.Position = start + 8;
                byteRate = reader.ReadInt32();
            }
            else if (id == "data" && byteRate > 0)
            {
                return (Math.Min(size, reader.BaseStream.Length - start), byteRate);
            }
            reader.BaseStream.Position = start + size + (size & 1);
        }
        throw new InvalidDataException(file + " is not a WAV file.");
    }
}
