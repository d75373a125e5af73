using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels
{
	/// <summary>
	/// Backs <c>Popup/UsbImport.cshtml</c>. Its options reuse <see cref="CdRipFolderOption"/>, the
	/// same "local audio folders under your Media Folders" dropdown item the CD rip
	/// form uses, since the two popups offer the same choice of folder.
	/// </summary>
	public class UsbImportViewModel
	{
		public string PopupID { get; set; }

		public string ImportKey { get; set; }

		public string Error { get; set; }
		/// <summary>
		/// Starts as an empty list rather than null, so a model built without folders still renders
		/// an empty dropdown.
		/// </summary>
		public List<CdRipFolderOption> Folders { get; set; } = new List<CdRipFolderOption>();

		public bool Running { get; set; }
		public string SourcePath { get; set; }
		public string LibraryFolder { get; set; }
		public string Pattern { get; set; }
		public string PatternError { get; set; }
		public bool OverwriteExisting { get; set; }
		/// <summary>
		/// Defaults to true here, while UsbImportForm.Recursive has no initializer and binds false
		/// when the field is absent.
		/// </summary>
		public bool Recursive { get; set; } = true;
		public int Percent { get; set; }
		public string ProgressText { get; set; }

		/// <summary>
		/// Results of a scan against the source folder, shown under "Import Results".
		/// </summary>
		public UsbImportSummaryViewModel Summary { get; set; } = new UsbImportSummaryViewModel();
	}

	/// <summary>
	/// Backs <c>Popup/UsbImport.cshtml</c>'s "Import Results" fieldset: one count
	/// line per source format.
	/// </summary>
	public class UsbImportSummaryViewModel
	{
		public bool ShowResults { get; set; }

		/// <summary>The chosen source folder's own problem, if any.</summary>
		public string SourceError { get; set; }

		/// <summary>
		/// Starts empty rather than null, so a summary without results still has a list to iterate.
		/// </summary>
		public List<LorsaLio.LocalSound.Features.UsbImport.UsbImportFormatCount> Formats { get; set; }
			= new List<LorsaLio.LocalSound.Features.UsbImport.UsbImportFormatCount>();
	}
}
