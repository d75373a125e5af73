namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The removable drives of the Devices tree as devices an export can remember: label, vendor,
/// model, serial or volume id, and space.
/// </summary>
public partial class LibraryService
{
    public List<RemovableDeviceInfo> RemovableDevices() =>
        ComputerDrives().Where(drive => drive.Entry.Kind == ComputerFolderKind.Removable && Directory.Exists(drive.Entry.Path)).Select(ReadRemovableDevice).ToList();

    /// <summary>
    /// Space by statvfs (DriveInfo); on Linux the label and volume id from /dev/disk/by-label and
    /// by-uuid, vendor and model from /sys/block, and the serial of the disk or of the USB device
    /// it hangs from; on Windows the volume label.
    /// </summary>
    private static RemovableDeviceInfo ReadRemovableDevice(ComputerDrive drive)
    {
        var info = new RemovableDeviceInfo { Root = drive.Entry.Path, Label = drive.Entry.Name, Vendor = "", Model = "", Serial = "", VolumeId = "" };
        try
        {
            var space = new DriveInfo(drive.Entry.Path);
            (info.TotalBytes, info.FreeBytes) = (space.TotalSize, space.AvailableFreeSpace);
            if (OperatingSystem.IsWindows())
                info.Label = space.VolumeLabel;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
        }
        if (OperatingSystem.IsWindows())
            return info;

        string device = Path.GetFileName(new FileInfo(drive.Device).ResolveLinkTarget(true)?.FullName ?? drive.Device);
        string? Link(string folder) => Directory.Exists("/dev/disk/" + folder)
            ? new DirectoryInfo("/dev/disk/" + folder).EnumerateFiles().FirstOrDefault(link => Path.GetFileName(link.ResolveLinkTarget(true)?.FullName) == device) is { } found
                ? System.Text.RegularExpressions.Regex.Unescape(found.Name) : null
            : null;
        string Read(string path) => File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        info.Label = Link("by-label") ?? info.Label;
        info.VolumeId = Link("by-uuid") ?? "";
        if (DiskOf(drive.Device) is not { } disk)
            return info;
        info.Vendor = Read(Path.Combine(disk, "device", "vendor"));
        info.Model = Read(Path.Combine(disk, "device", "model"));
        for (DirectoryInfo? folder = new(disk); folder != null && folder.FullName != "/sys/devices"; folder = folder.Parent)
        {
            info.Serial = Read(Path.Combine(folder.FullName, "serial"));
            if (info.Serial.Length > 0 || File.Exists(Path.Combine(folder.FullName, "idVendor")))
                break;
        }
        return info;
    }
}
