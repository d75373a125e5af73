namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// A folder or drive of the Computer section, shown as a track table.
/// </summary>
public class ComputerViewSource : ViewSource
{
    public ComputerViewSource() : base(ViewSourceType.Device)
    {
    }

    public string FolderPath { get; set; } = "";

    public List<Track> Tracks { get; set; } = [];

    /// <summary>
    /// An optical drive's audio CD, shown in the CD columns.
    /// </summary>
    public bool IsAudioCd { get; set; }
}
