namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Backs the USB import popup. Same concept as <see cref="UsbExportForm"/>; the
	/// field names are the popup's own binding keys exactly.
	/// </summary>
	public class UsbImportForm
	{
		public string ImportKey { get; set; }

		/// <summary>
		/// Absolute path of whatever folder (or mounted device) holds the
		/// track files to import.
		/// </summary>
		public string SourcePath { get; set; }

		/// <summary>
		/// The user's own chosen local audio folder under Media Folders.
		/// </summary>
		public string LibraryFolder { get; set; }

		public string FilePathSavePattern { get; set; }
		public bool OverwriteExisting { get; set; }
		/// <summary>
		/// Binds false when the field is absent, while UsbImportViewModel.Recursive defaults to
		/// true.
		/// </summary>
		public bool Recursive { get; set; }
	}
}
