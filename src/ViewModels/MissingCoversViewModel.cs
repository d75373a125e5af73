/*
 * Binds the missing album covers popup to its plan and a flag for whether it is running.
 */
using LorsaLio.LocalSound.Features.MusicBrainz;

namespace LorsaLio.LocalSound.ViewModels;

public class MissingCoversViewModel
{
	public string PopupID { get; set; } = Popup.MissingAlbumCovers;
	public bool IsRunning { get; set; } = false;
	public MissingCoversPlan Plan { get; set; } = null!;
}
