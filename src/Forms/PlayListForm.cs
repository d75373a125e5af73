namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives an existing play list's edit popup.
	/// </summary>
	public class PlayListForm
	{
		public string PopupID { get; set; }
		public string Button { get; set; }
		public string Id { get; set; }
		public string Name { get; set; }
		public string TrackIDs { get; set; }
		/// <summary>
		/// Nullable, so an absent selection is null rather than index 0.
		/// </summary>
		public int? Selection { get; set; }
	}
}
