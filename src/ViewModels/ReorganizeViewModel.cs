/*
 * Binds the reorganize popup identifier to the plan it shows.
 */
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

public class ReorganizeViewModel
{
	public string PopupID { get; set; } = Popup.Reorganize;
	public ReorganizePlan Plan { get; set; } = null!;
}
