using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UsbExport;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The export popup: destination, source and options with the summary of what the export would do,
/// the question before deleting, and the running export's progress. The options are remembered per
/// device (its serial or volume id; a plain folder by its path).
/// </summary>
public class UsbExportController(IUsbExportService usbExportService, ILibraryService libraryService, IStatusService statusService,
    IMultiLanguageService multiLanguageService, IUserSettingsService userSettingsService) : Controller
{
    /// <summary>
    /// The popup for the destination (else the first removable drive) with its remembered options,
    /// or the running export.
    /// </summary>
    public IActionResult Index(string? path, string? popupId)
    {
        var model = new UsbExportViewModel { PopupID = popupId ?? Popup.UsbExport };
        if (usbExportService.RunningRequest is { } running)
        {
            StatusViewModel_UsbExport status = usbExportService.GetStatus();
            model.Running = true;
            model.ExportKey = running.ExportKey;
            model.Percent = status.Percent;
            model.ProgressText = status.Text;
            return PartialView(Setup(model, running.Destination, running.Settings, new UsbExportSummaryViewModel
            {
                ShowResults = true, Formats = status.Formats, NeededBytes = status.Total.Bytes,
            }));
        }
        if (!libraryService.HasLibrary)
        {
            model.Error = multiLanguageService.GetValue("usbExport/noLibrary");
            return PartialView(model);
        }
        model.ExportKey = Guid.NewGuid().ToString("N");
        string destination = path ?? libraryService.RemovableDevices().FirstOrDefault()?.Root ?? "";
        return PartialView(Setup(model, destination, userSettingsService.UserSettings.UsbExports.GetValueOrDefault(DeviceKey(destination)) ?? new(), null));
    }

    /// <summary>
    /// What the form's choices would do, refreshed as they change.
    /// </summary>
    [HttpGet]
    public IActionResult Summary(UsbExportForm form) => PartialView(Summary(RequestOf(form)));

    /// <summary>
    /// Starts the export and remembers its options; deletes not yet agreed to are asked about
    /// first ("keep" exports without them). A refused start shows the popup again with the reason.
    /// </summary>
    [HttpPost]
    [Features.Misc.NotWhileReorganizing]
    public IActionResult Start(UsbExportForm form, string? button)
    {
        UsbExportRequest request = RequestOf(form);
        if (button == "keep")
            request.Settings.DeleteOthers = false;
        bool started = usbExportService.TryStart(request, out int deletesToConfirm);
        if (started || deletesToConfirm > 0)
        {
            userSettingsService.UserSettings.UsbExports[DeviceKey(form.Destination)] = SettingsOf(form);
            userSettingsService.Save();
        }
        if (started)
            return Ok(statusService.GetStatusViewModel());
        if (deletesToConfirm > 0)
        {
            return PartialView("ConfirmDelete", new UsbExportConfirmDeleteViewModel
            {
                PopupID = Popup.UsbExport, Message = multiLanguageService.GetValue("usbExport/confirmDelete", deletesToConfirm.ToString()), Form = form,
            });
        }
        var model = new UsbExportViewModel
        {
            ExportKey = form.ExportKey,
            Error = usbExportService.IsRunning ? multiLanguageService.GetValue("usbExport/busy") : "",
        };
        return PartialView("Index", Setup(model, form.Destination, SettingsOf(form), null));
    }

    [HttpPost]
    public IActionResult Stop()
    {
        usbExportService.Stop();
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The model's destination, its device, options, playlists and summary (planned when not given).
    /// </summary>
    private UsbExportViewModel Setup(UsbExportViewModel model, string destination, UsbExportSettings settings, UsbExportSummaryViewModel? summary)
    {
        model.Destination = destination;
        model.Device = Device(destination);
        model.Settings = settings;
        model.PlayLists = PlayList.OrderByName(libraryService.Library?.PlayLists.ToList() ?? []).Select(playList => new UsbExportPlayListOption
        {
            ID = playList.ID, Name = playList.Name, IsDynamic = playList.IsDynamic, Selected = settings.PlayListIDs.Contains(playList.ID),
        }).ToList();
        model.Summary = summary ?? Summary(new UsbExportRequest { ExportKey = model.ExportKey, Destination = destination, Settings = settings });
        return model;
    }

    private UsbExportSummaryViewModel Summary(UsbExportRequest request)
    {
        UsbExportPlan plan = usbExportService.Plan(request);
        return new UsbExportSummaryViewModel
        {
            Error = plan.Error, Formats = plan.Formats, Deletes = plan.Deletes.Count, NeededBytes = plan.NeededBytes, FreeBytes = plan.FreeBytes,
            FitsOnDestination = plan.FitsOnDestination, HasWork = plan.Error == null && plan.HasWork,
        };
    }

    private RemovableDeviceInfo? Device(string? destination) =>
        LibraryService.TryNormalizeFolderPath(destination, out string folder)
            ? libraryService.RemovableDevices().FirstOrDefault(device => MediaFolderWatcher.IsUnder(folder, device.Root)) : null;

    /// <summary>
    /// The device's key, else the destination's normalized path.
    /// </summary>
    private string DeviceKey(string? destination) =>
        Device(destination)?.Key ?? (LibraryService.TryNormalizeFolderPath(destination, out string folder) ? folder : "");

    private static UsbExportRequest RequestOf(UsbExportForm form) =>
        new() { ExportKey = form.ExportKey ?? "", Destination = form.Destination ?? "", Settings = SettingsOf(form), ConfirmDelete = form.ConfirmDelete };

    private static UsbExportSettings SettingsOf(UsbExportForm form) => new()
    {
        PlayListsOnly = form.Source == UsbExportForm.SourcePlayLists,
        OverwriteExisting = form.OverwriteExisting,
        DeleteOthers = form.DeleteOthers,
        ConvertToMp3 = form.ConvertToMp3,
        PlayListIDs = form.PlayListIDs ?? [],
        FilePathSavePattern = form.FilePathSavePattern ?? "",
        CreatePlayListFiles = form.CreatePlayListFiles,
        CopyCovers = form.CopyCovers,
        Mp3Bitrate = form.Mp3Bitrate,
    };
}
