/*
 * Pairs a genre card with an artists view model for a genre detail view.
 */
using LorsaLio.LocalSound.Features.Library;

namespace LorsaLio.LocalSound.ViewModels;

public class GenreDetailViewModel
{
	public GenreCard Genre { get; set; } = null!;
	public ArtistsContentViewModel Artists { get; set; } = null!;
}
