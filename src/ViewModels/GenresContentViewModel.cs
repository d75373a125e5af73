/*
 * Holds one page of genre cards with paging counts: how many were skipped and the total.
 */
using LorsaLio.LocalSound.Features.Library;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

public class GenresContentViewModel
{
	public List<GenreCard> Genres { get; set; } = null!;
	public int Skipped { get; set; } = 0;
	public int Total { get; set; } = 0;
}
