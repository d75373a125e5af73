namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives the ✎ Edit - Track data - popup and its all/selected submit
	/// buttons.
	/// </summary>
	public class EditTracksForm
	{
		public string IDs {get;set;}
		public string Title {get;set;}
		/// <summary>
		/// Performers, AlbumArtists, Composers and Genres bind as arrays, one element per posted
		/// value.
		/// </summary>
		public string[] Performers {get;set;}
		public string[] AlbumArtists {get;set;}
		public string Album {get;set;}
		public string NbrOnAlbum {get;set;}
		public string DiscNumber {get;set;}
		public string[] Composers {get;set;}
		public string Year {get;set;}
		public string[] Genres {get;set;}
		public string MusicBrainzReleaseID {get;set;}
		/// <summary>
		/// An int, so an absent rating binds as 0.
		/// </summary>
		public int Rating {get;set;}
		public bool RenameAndMoveFile {get;set;}
		public string Button {get;set;}
	}
}
