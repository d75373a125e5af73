/*
 * Holds the USB export popup's state across its stages. During setup it holds the destination,
 * device, settings, playlist options and the MP3 bitrates on offer, and during the run it holds a
 * running flag, percent and text.
 */
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UserSettings;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

public class UsbExportViewModel
{
	public string PopupID { get; set; } = Popup.UsbExport;
	public string ExportKey { get; set; } = "";
	public string Error { get; set; } = "";

	// progress
	public bool Running { get; set; } = false;

	// setup
	public string Destination { get; set; } = "";
	/// <summary>
	/// Null until a removable device is known.
	/// </summary>
	public RemovableDeviceInfo? Device { get; set; } = null;
	public UsbExportSettings Settings { get; set; } = new UsbExportSettings();
	public List<UsbExportPlayListOption> PlayLists { get; set; } = new List<UsbExportPlayListOption>();
	/// <summary>
	/// Defaults to the CD rip encoder's bitrate list, so both features offer the same choices.
	/// </summary>
	public IReadOnlyList<int> Mp3Bitrates { get; set; } = CdRipEncoder.Mp3Bitrates;
	public UsbExportSummaryViewModel Summary { get; set; } = new UsbExportSummaryViewModel();

	// plan, doing
	public int Percent { get; set; } = 0;
	public string ProgressText { get; set; } = "";
}
