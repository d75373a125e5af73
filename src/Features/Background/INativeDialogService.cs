namespace LorsaLio.LocalSound.Features.Background;

// A file or a folder, asked of the desktop rather than the browser.
// Null comes back when the dialog is left — none of these dialogs ever throws on a dismissal.
public interface INativeDialogService
{
	/// <summary>
	/// Each filter pairs a name shown in the dialog with the extensions it admits.
	/// </summary>
	string? ShowOpenFile(string title, string defaultPath, (string Name, string[] Extensions)[] filters);	// defaultPath: a file path, its directory, or a directory; may be empty
	string? ShowSaveFile(string title, string defaultPath, (string Name, string[] Extensions)[] filters);	// defaultPath: its file name is proposed, its directory is opened
	string? ShowOpenFolder(string title, string defaultPath);																// defaultPath: a directory, may be empty
}
