/*
 * Carries a posted CD rip form: album-level data and output options, plus one CdRipTrackForm per
 * track with its index, selection flag, performer and title. Year and disc fields arrive as
 * strings and are not parsed here.
 */
using System.Collections.Generic;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives the CD rip popup. Per-track selection/performer/title values bind
	/// as <c>Tracks</c>.
	/// </summary>
	public class CdRipForm
	{
		public string DraftKey { get; set; }
		public string MusicBrainzReleaseId { get; set; }
		public string AlbumArtist { get; set; }
		public string Album { get; set; }
		public string Genre { get; set; }
		public string Year { get; set; }
		public string DiscNumber { get; set; }
		public string DiscCount { get; set; }
		public string Format { get; set; }
		public int Mp3Bitrate { get; set; }
		public string LibraryFolder { get; set; }
		public string FilePathSavePattern { get; set; }
		public bool OverwriteExisting { get; set; }
		/// <summary>
		/// Starts empty, so a post without track rows still yields a usable list.
		/// </summary>
		public List<CdRipTrackForm> Tracks { get; set; } = new List<CdRipTrackForm>();
	}

	public class CdRipTrackForm
	{
		public int TrackIndex { get; set; }
		public bool Selected { get; set; }
		public string Performer { get; set; }
		public string Title { get; set; }
	}
}
