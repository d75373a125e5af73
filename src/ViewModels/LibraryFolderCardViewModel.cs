/*
 * Carries one library folder form into a card, along with its index and field id as strings, a
 * flag for showing a remove control, and a flag for watching being turned off on this computer.
 */
using LorsaLio.LocalSound.Forms;

namespace LorsaLio.LocalSound.ViewModels;

public class LibraryFolderCardViewModel
{
	public string Index { get; set; } = "";
	public string FieldId { get; set; } = "";
	public bool ShowRemove { get; set; } = false;
	public bool WatchOffOnThisComputer { get; set; } = false;
	public LibraryFolderForm Folder { get; set; } = null!;
}
