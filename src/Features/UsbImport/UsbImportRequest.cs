namespace LorsaLio.LocalSound.Features.UsbImport;

/// <summary>
/// What to import: the source folder or files, and the library folder with its pattern.
/// </summary>
public class UsbImportRequest
{
    public string ImportKey { get; set; } = "";

    public string SourcePath { get; set; } = "";

    /// <summary>
    /// The chosen files; null for the source folder's files.
    /// </summary>
    public List<string>? Files { get; set; }

    public string LibraryFolder { get; set; } = "";

    public string FilePathSavePattern { get; set; } = "";

    public bool OverwriteExisting { get; set; }

    public bool Recursive { get; set; }
}
