namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Receives the ✎ Edit - Find missing covers popup callback.
	/// </summary>
	public class MissingCoversForm
	{
		/// <summary>
		/// The callback carries just the popup's ID.
		/// </summary>
		public string PopupID { get; set; }
	}
}
