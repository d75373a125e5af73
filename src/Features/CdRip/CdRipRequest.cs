namespace LorsaLio.LocalSound.Features.CdRip;

/// <summary>
/// How a draft's selected tracks are ripped: the format and MP3 bitrate, the library folder with
/// the pattern the files are named by, and whether files already there are replaced.
/// </summary>
public class CdRipRequest
{
    public string DraftKey { get; set; } = "";

    public CdRipFormat Format { get; set; }

    public int Mp3Bitrate { get; set; } = 320;

    public string LibraryFolder { get; set; } = "";

    public string FilePathSavePattern { get; set; } = "";

    public bool OverwriteExisting { get; set; }
}
