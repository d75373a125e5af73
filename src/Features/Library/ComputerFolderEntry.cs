namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// One entry of the Computer section's Devices tree.
/// </summary>
public class ComputerFolderEntry
{
    public string Path { get; set; } = "";

    public string Name { get; set; } = "";

    public ComputerFolderKind Kind { get; set; }

    public bool IsGroup { get; set; }

    public bool CanEject { get; set; }
}
