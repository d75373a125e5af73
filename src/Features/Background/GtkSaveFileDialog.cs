namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// GTK 3 file chooser dialogs on Linux.
/// </summary>
public static class GtkSaveFileDialog
{
    public static string? ShowOpen(string title, string folder, (string Name, string[] Extensions)[]? filters) => throw new NotImplementedException("[start]");

    public static string? Show(string title, string folder, string fileName, (string Name, string[] Extensions)[]? filters) => throw new NotImplementedException("[start]");

    public static string? ShowFolder(string title, string folder) => throw new NotImplementedException("[start]");
}
