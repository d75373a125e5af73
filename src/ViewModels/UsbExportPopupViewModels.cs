using LorsaLio.LocalSound.Features.UsbExport;

namespace LorsaLio.LocalSound.ViewModels
{
	/// <summary>
	/// One entry in either the library selector or the play-list multiselect below
	/// it. <c>ID</c> is the library's stamped ID (<see cref="UsbExportForm.Source"/>)
	/// or a play-list's GUID (submitted back in <see cref="UsbExportForm.PlayListIDs"/>).
	/// <c>IsDynamic</c> is only true for the Play List source's dynamic (rule-based)
	/// play lists.
	/// </summary>
	public class UsbExportPlayListOption
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public bool IsDynamic { get; set; }
		public bool Selected { get; set; }
	}

	/// <summary>
	/// Mirrors <c>ConfirmDeleteViewModel</c>: a confirm-delete popup for an export.
	/// </summary>
	public class UsbExportConfirmDeleteViewModel
	{
		public string PopupID { get; set; }
		public string Message { get; set; }
		/// <summary>
		/// The export's choices, posted again with the answer.
		/// </summary>
		public LorsaLio.LocalSound.Forms.UsbExportForm Form { get; set; }
	}

	/// <summary>
	/// What an export's summary shows: the size per format, free space on the
	/// destination, and any error (bad destination, nothing selected).
	/// </summary>
	public class UsbExportSummaryViewModel
	{
		public bool ShowResults { get; set; }
		/// <summary>
		/// Defaults to true, so a summary whose sizes were never measured does not report a
		/// shortfall.
		/// </summary>
		public bool FitsOnDestination { get; set; } = true;
		public string Error { get; set; }
		public int Deletes { get; set; }
		public long NeededBytes { get; set; }
		public long FreeBytes { get; set; }
		public bool HasWork { get; set; }

		/// <summary>
		/// Starts as an empty list rather than null, so a summary with no formats still has a list
		/// to iterate.
		/// </summary>
		public System.Collections.Generic.List<UsbExportFormatCount> Formats { get; set; }
			= new System.Collections.Generic.List<UsbExportFormatCount>();
	}
}
