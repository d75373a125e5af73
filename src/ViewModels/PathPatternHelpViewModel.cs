/*
 * Options for the path pattern help, tied to one input element by its id.
 */
namespace LorsaLio.LocalSound.ViewModels;

public class PathPatternHelpViewModel
{
	public string InputId { get; set; } = "";
	public bool WithPlaylistName { get; set; } = false;
	public bool PortableNames { get; set; } = false;
	public bool Disabled { get; set; } = false;
}
