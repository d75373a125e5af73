using System.Collections.Generic;

namespace LorsaLio.LocalSound.Forms
{
	/// <summary>
	/// Backs the USB export popup. Field names are the popup's own binding keys exactly.
	/// </summary>
	public class UsbExportForm
	{
		/// <summary>
		/// Besides these two values, Source may carry a library's stamped ID, as described for
		/// UsbExportPlayListOption.ID.
		/// </summary>
		public const string SourceLibrary="library";
		public const string SourcePlayLists="playlists";

		public string ExportKey { get; set; }

		/// <summary>
		/// Absolute path the USB (or SD card, Camera, external) drive appears as on this
		/// computer.
		/// </summary>
		public string Destination { get; set; }
		public string Source { get; set; }
		public string FilePathSavePattern { get; set; }

		public bool OverwriteExisting { get; set; }

		public bool DeleteOthers { get; set; }

		public bool ConfirmDelete { get; set; }

		/// <summary>
		/// Whether the export also writes play list files.
		/// </summary>
		public bool CreatePlayListFiles { get; set; }

		public bool CopyCovers { get; set; }

		/// <summary>
		/// Transcode exported audio to MP3 while copying.
		/// </summary>
		public bool ConvertToMp3 { get; set; }

		/// <summary>
		/// An absent value binds as 0, unlike UsbExportSettings.Mp3Bitrate, which defaults to 192.
		/// </summary>
		public int Mp3Bitrate { get; set; }

		/// <summary>
		/// JSON form field name "PlayListIDs".
		/// </summary>
		public List<string> PlayListIDs { get; set; } = new List<string>();
	}
}
