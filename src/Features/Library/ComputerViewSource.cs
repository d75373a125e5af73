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
}
