using System.Runtime.InteropServices;
using CdDriveStandIn;

namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// The audio CD in an optical drive, named by its device (/dev/sr0, D:\): its table of contents
/// read from the machine's drive, or from the CD drive stand-in of stubs/CdDrive when
/// LocalSoundOptions.CdDriveStandInFolder names the stand-in's folder.
/// </summary>
public class CdDrives(string? standInFolder)
{
    private const int OpenReadNonBlocking = 0x800;
    private const uint CdromReadTocHeader = 0x5305;
    private const uint CdromReadTocEntry = 0x5306;
    private const uint CdromDiscStatus = 0x5327;
    private const byte CdromLba = 1;
    private const byte CdromLeadOut = 0xAA;
    private const int DiscStatusAudio = 100;
    private const int DiscStatusMixed = 105;

    public StandInCdDrive? StandIn { get; } = string.IsNullOrWhiteSpace(standInFolder) ? null : new StandInCdDrive(Path.GetFullPath(standInFolder));

    public bool IsStandIn(string device) => StandIn != null && Library.LibraryService.FolderPathComparer.Equals(StandIn.Folder, device);

    /// <summary>
    /// Whether the drive holds an audio CD: audio tracks on Linux, the Track##.cda files the disc
    /// shows on Windows.
    /// </summary>
    public bool HasAudioCd(string device)
    {
        if (IsStandIn(device))
            return StandIn!.HasAudioCd;
        if (OperatingSystem.IsWindows())
            return CdaFiles(device).Length > 0;
        int handle = open(device, OpenReadNonBlocking);
        if (handle < 0)
            return false;
        int status = ioctl(handle, CdromDiscStatus, 0);
        close(handle);
        return status is DiscStatusAudio or DiscStatusMixed;
    }

    /// <summary>
    /// The disc's table of contents; null for an empty or unreadable drive.
    /// </summary>
    public CdToc? ReadToc(string device)
    {
        if (IsStandIn(device))
            return StandIn!.ReadToc() is { } toc ? new CdToc(1, toc.TrackOffsets, toc.LeadOut) : null;
        return OperatingSystem.IsWindows() ? ReadCdaToc(device) : ReadLinuxToc(device);
    }

    /// <summary>
    /// The stand-in's file holding a track's audio; null for a real drive.
    /// </summary>
    public string? StandInTrackFile(string device, int number) => IsStandIn(device) ? StandIn!.TrackFile(number) : null;

    private static string[] CdaFiles(string drive)
    {
        try
        {
            return Directory.GetFiles(drive, "*.cda").Order(StringComparer.OrdinalIgnoreCase).ToArray();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>
    /// Each Track##.cda file holds its track's number (byte 22), first sector (28) and length in
    /// sectors (32), sectors counted after the lead-in.
    /// </summary>
    private static CdToc? ReadCdaToc(string drive)
    {
        var tracks = CdaFiles(drive).Select(File.ReadAllBytes).Where(data => data.Length >= 36)
            .Select(data => (Number: BitConverter.ToUInt16(data, 22), Start: BitConverter.ToInt32(data, 28), Length: BitConverter.ToInt32(data, 32)))
            .OrderBy(track => track.Number).ToList();
        return tracks.Count == 0 ? null
            : new CdToc(tracks[0].Number, tracks.Select(track => track.Start + 150).ToList(), tracks[^1].Start + tracks[^1].Length + 150);
    }

    private static CdToc? ReadLinuxToc(string device)
    {
        int handle = open(device, OpenReadNonBlocking);
        if (handle < 0)
            return null;
        try
        {
            var header = new TocHeader();
            if (ioctl(handle, CdromReadTocHeader, ref header) < 0)
                return null;
            var offsets = new List<int>();
            for (int number = header.First; number <= header.Last + 1; number++)
            {
                var entry = new TocEntry { Track = number > header.Last ? CdromLeadOut : (byte)number, Format = CdromLba };
                if (ioctl(handle, CdromReadTocEntry, ref entry) < 0)
                    return null;
                offsets.Add(entry.Lba + 150);
            }
            return new CdToc(header.First, offsets[..^1], offsets[^1]);
        }
        finally
        {
            close(handle);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct TocHeader
    {
        public byte First;
        public byte Last;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct TocEntry
    {
        public byte Track;
        public byte AdrControl;
        public byte Format;
        public int Lba;
        public byte DataMode;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int handle, nuint request, nint argument);

    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int handle, nuint request, ref TocHeader header);

    [DllImport("libc", SetLastError = true)]
    private static extern int ioctl(int handle, nuint request, ref TocEntry entry);

    [DllImport("libc")]
    private static extern int close(int handle);
}
