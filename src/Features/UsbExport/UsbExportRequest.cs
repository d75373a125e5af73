using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Features.UsbExport;

/// <summary>
/// What to export: the library or chosen playlists (as the settings say), to a destination
/// folder, with the export's options.
/// </summary>
public class UsbExportRequest
{
    public string ExportKey { get; set; } = "";

    public string Destination { get; set; } = "";

    public UsbExportSettings Settings { get; set; } = new();

    /// <summary>
    /// The user agreed to the deletes Settings.DeleteOthers finds.
    /// </summary>
    public bool ConfirmDelete { get; set; }
}
