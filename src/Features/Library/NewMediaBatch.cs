namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The files and folders the media folder watcher saw appear, handed to the AddNewMediaFiles job.
/// </summary>
public class NewMediaBatch
{
    public int Generation { get; set; }

    public List<string> Files { get; set; } = [];

    public List<string> Directories { get; set; } = [];

    public List<string> SettlingDirectories { get; set; } = [];
}
