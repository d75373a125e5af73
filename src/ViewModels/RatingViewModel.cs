/*
 * Inputs for showing a rating: its value, whether it can be edited, a CSS class, a group name and
 * an optional track id.
 */
using System;

namespace LorsaLio.LocalSound.ViewModels;

public class RatingViewModel
{
	public int Rating { get; set; } = 0;
	public bool Editable { get; set; } = false;
	public string CssClass { get; set; } = "";
	public string Group { get; set; } = "";
	public Guid? TrackID { get; set; } = null;
}
