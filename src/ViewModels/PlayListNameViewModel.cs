/*
 * Popup data for naming or renaming a playlist. It carries track IDs as one string, an optional
 * selection value, and error state from validation.
 */
namespace LorsaLio.LocalSound.ViewModels;

public class PlayListNameViewModel
{
	public string PopupID { get; set; } = Popup.PlayListName;
	public string Id { get; set; } = "";
	public string Name { get; set; } = "";
	public string TrackIDs { get; set; } = "";
	public int? Selection { get; set; } = null;
	public string Error { get; set; } = "";
	public bool NameInvalid { get; set; } = false;
	public bool IsRename { get; set; } = false;
}
