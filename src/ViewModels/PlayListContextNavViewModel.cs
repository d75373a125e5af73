/*
 * Holds the ID of the playlist that a context menu acts on.
 */
namespace LorsaLio.LocalSound.ViewModels;

public class PlayListContextNavViewModel
{
	public string ID { get; set; } = "";
}
