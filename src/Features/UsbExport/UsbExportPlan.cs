namespace LorsaLio.LocalSound.Features.UsbExport;

/// <summary>
/// What an export would do: each file it would write (or skip), the files under the export folder
/// it would delete, the playlist files it would write, and the bytes needed and free.
/// </summary>
public class UsbExportPlan
{
    /// <summary>
    /// Why nothing can be exported; null when the request is fine.
    /// </summary>
    public string? Error { get; set; }

    public List<UsbExportPlanFile> Files { get; set; } = [];

    public List<string> Deletes { get; set; } = [];

    public List<UsbExportPlayListFile> PlayListFiles { get; set; } = [];

    public List<UsbExportFormatCount> Formats { get; set; } = [];

    public long NeededBytes { get; set; }

    public long FreeBytes { get; set; }

    /// <summary>
    /// The needed bytes fit in the free ones and those the overwrites and deletes give back.
    /// </summary>
    public bool FitsOnDestination { get; set; } = true;

    public bool HasWork => Files.Any(file => file.Action != UsbExportAction.Skip) || Deletes.Count > 0 || PlayListFiles.Count > 0;
}

/// <summary>
/// A track (Format is its source format) or a cover (Format empty) and where it goes.
/// </summary>
public record UsbExportPlanFile(string Source, string Target, UsbExportAction Action, long Bytes, string Format);

/// <summary>
/// A playlist's M3U file and where each of its tracks went.
/// </summary>
public record UsbExportPlayListFile(string PlayListID, string Path, Dictionary<Guid, string> Targets);
