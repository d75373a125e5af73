/*
 * Holds the values shown in the track edit form, either for one track or combined over several.
 * Init copies one track's values and turns null strings into "", and Merge then folds in each
 * further track: a string field that differs becomes the caller's placeholder, a numeric field
 * becomes -1, and list fields are compared slot by slot. Init must run before Merge, because Merge
 * compares Composers without first replacing a null array, and Init is what sets it to an empty
 * array.
 */
using LorsaLio.LocalSound.Features.Library;
using System;
using System.Linq;

namespace LorsaLio.LocalSound.ViewModels;

public class EditTracksViewModel
{
	public bool MultiMode { get; set; } = false;
	public string IDs { get; set; } = "";
	public bool RenameAndMoveFile { get; set; } = false;

	public string FileName { get; set; } = "";
	public string AbsolutePath { get; set; } = "";
	public string AddedToLibraryDateTimeString { get; set; } = "";
	public string FileModificationDateTimeString { get; set; } = "";
	public string FileCreationDateTimeString { get; set; } = "";
	public string CoverImageFileName { get; set; } = "";
	public bool HasEmbeddedPictures { get; set; } = false;
	public string Title { get; set; } = "";
	public string[] Performers { get; set; } = null;
	public string[] AlbumArtists { get; set; } = null;
	public string Album { get; set; } = "";
	/// <summary>
	/// -1 is also the value Merge writes when the merged tracks disagree, so it stands for both
	/// "none" and "various".
	/// </summary>
	public int NbrOnAlbum { get; set; } = -1;
	public int DiscNumber { get; set; } = -1;
	public string[] Composers { get; set; } = null;
	public int Year { get; set; } = -1;
	public string LengthFormated { get; set; } = "";
	public string FileSizeFormatted { get; set; } = "";
	public string[] Genres { get; set; } = null;
	public int Rating { get; set; } = -1;
	public string MusicBrainzReleaseID { get; set; } = "";

	/// <summary>
	/// Copies the track's values as the starting point for a later Merge. String fields get "" for
	/// null, so Merge can call Equals on them without a null check.
	/// </summary>
	public void Init(Track track)
	{
		FileName = track.FileName ?? "";
		AbsolutePath = track.AbsolutePath ?? "";
		AddedToLibraryDateTimeString = track.AddedToLibraryDateTime.ToString();
		FileModificationDateTimeString = track.FileModificationDateTime.ToString();
		FileCreationDateTimeString = track.FileCreationDateTime.ToString();
		CoverImageFileName = track.CoverImageFileName ?? "";
		HasEmbeddedPictures = track.HasEmbeddedPictures;
		Title = track.Title ?? "";
		// ToArray gives the view model its own array, so Merge can overwrite slots without
		// touching the track's list. A null list stays null here, unlike Composers.
		Performers = track.Performers?.ToArray();
		AlbumArtists = track.AlbumArtists?.ToArray();
		Album = track.Album ?? "";
		NbrOnAlbum = track.NbrOnAlbum;
		DiscNumber = track.DiscNumber;
		// Composers is the one list turned into an empty array for null. Merge relies on this
		// because it reads Composers.Length directly.
		Composers = track.Composers?.ToArray() ?? [];
		Year = track.Year;
		LengthFormated = track.LengthFormated ?? "";
		FileSizeFormatted = track.FileSizeFormatted ?? "";
		Genres = track.Genres?.ToArray();
		Rating = track.Rating;
		MusicBrainzReleaseID = track.MusicBrainzReleaseID ?? "";
	}

	/// <summary>
	/// Merges one more track into the values already held. Once a string field holds the
	/// placeholder it stays there, unless a later track's value happens to equal the placeholder
	/// text. A track's null string never equals a held "", so a null title against an empty title
	/// also gives the placeholder.
	/// </summary>
	public void Merge(Track track, string variousPlaceholder)
	{
		if (FileName.Equals(track.FileName) == false)
			FileName = variousPlaceholder;
		if (AbsolutePath.Equals(track.AbsolutePath) == false)
			AbsolutePath = variousPlaceholder;
		if (AddedToLibraryDateTimeString.Equals(track.AddedToLibraryDateTime.ToString()) == false)
			AddedToLibraryDateTimeString = variousPlaceholder;
		if (FileModificationDateTimeString.Equals(track.FileModificationDateTime.ToString()) == false)
			FileModificationDateTimeString = variousPlaceholder;
		if (FileCreationDateTimeString.Equals(track.FileCreationDateTime.ToString()) == false)
			FileCreationDateTimeString = variousPlaceholder;
		if (CoverImageFileName.Equals(track.CoverImageFileName) == false)
			CoverImageFileName = variousPlaceholder;
		if (Title.Equals(track.Title) == false)
			Title = variousPlaceholder;
		// Lists merge position by position. For example, held ["X","Y"] and the track's
		// ["X","Z","W"]: slot 0 matches, slot 1 becomes the placeholder, and the next loop appends
		// one placeholder, giving ["X", placeholder, placeholder].
		Performers ??= new string[0];
		var performers = track.Performers ?? new string[0];
		for (int n = 0; n < Performers.Count(); n++)
		{
			// The track's list is shorter than the held one, so this slot has no counterpart and
			// is marked as various.
			if (performers.Length - 1 < n)
				Performers[n] = variousPlaceholder;
			else if (Performers[n].Equals(performers[n]) == false)
				Performers[n] = variousPlaceholder;
		}
		// Adds one placeholder for each slot the track has beyond the held list's length, so the
		// result is as long as the longest list merged so far.
		for (int n = Performers.Count(); n < performers.Length; n++)
			Performers = Performers.Append(variousPlaceholder).ToArray();
		AlbumArtists ??= new string[0];
		var albumArtists = track.AlbumArtists ?? new string[0];
		for (int n = 0; n < AlbumArtists.Count(); n++)
		{
			if (albumArtists.Length - 1 < n)
				AlbumArtists[n] = variousPlaceholder;
			else if (AlbumArtists[n].Equals(albumArtists[n]) == false)
				AlbumArtists[n] = variousPlaceholder;
		}
		for (int n = AlbumArtists.Count(); n < albumArtists.Length; n++)
			AlbumArtists = AlbumArtists.Append(variousPlaceholder).ToArray();
		if (Album.Equals(track.Album) == false)
			Album = variousPlaceholder;
		// Numeric fields have no placeholder string, so -1 marks a disagreement.
		if (NbrOnAlbum != track.NbrOnAlbum)
			NbrOnAlbum = -1;
		if (DiscNumber != track.DiscNumber)
			DiscNumber = -1;
		// Composers is not null-coalesced here, so this loop depends on Init having set it to an
		// array.
		var composers = track.Composers ?? new string[0];
		for (int n = 0; n < Composers.Length; n++)
		{
			if (composers.Length - 1 < n)
				Composers[n] = variousPlaceholder;
			else if (Composers[n].Equals(composers[n]) == false)
				Composers[n] = variousPlaceholder;
		}
		for (int n = Composers.Length; n < composers.Length; n++)
			Composers = Composers.Append(variousPlaceholder).ToArray();
		if (Year != track.Year)
			Year = -1;
		if (LengthFormated.Equals(track.LengthFormated) == false)
			LengthFormated = variousPlaceholder;
		if (FileSizeFormatted.Equals(track.FileSizeFormatted) == false)
			FileSizeFormatted = variousPlaceholder;
		Genres ??= new string[0];
		var genres = track.Genres ?? new string[0];
		for (int n = 0; n < Genres.Count(); n++)
		{
			if (genres.Length - 1 < n)
				Genres[n] = variousPlaceholder;
			else if (Genres[n].Equals(genres[n]) == false)
				Genres[n] = variousPlaceholder;
		}
		for (int n = Genres.Count(); n < genres.Length; n++)
			Genres = Genres.Append(variousPlaceholder).ToArray();
		if (Rating != track.Rating)
			Rating = -1;
		// Unlike the other string fields, null and "" count as equal here, and the comparison is
		// ordinal.
		if (string.Equals(MusicBrainzReleaseID ?? "", track.MusicBrainzReleaseID ?? "", StringComparison.Ordinal) == false)
			MusicBrainzReleaseID = variousPlaceholder;
	}

}
