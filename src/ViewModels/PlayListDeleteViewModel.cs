/*
 * Popup data for deleting a playlist: its id and name.
 */
namespace LorsaLio.LocalSound.ViewModels;

public class PlayListDeleteViewModel
{
	public string PopupID { get; set; } = Popup.PlayListDelete;
	public string Id { get; set; } = "";
	public string Name { get; set; } = "";
}
