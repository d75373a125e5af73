using System.Diagnostics;
using System.Text.RegularExpressions;
using LorsaLio.LocalSound.Controllers;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The Computer section: the Devices tree of the user's music and downloads folders, the machine's
/// drives and the library's folders; a folder's audio files or an audio CD's tracks as a track
/// table; ejecting a drive.
/// </summary>
public partial class LibraryService
{
    /// <summary>
    /// The Devices tree's group of the library's folders.
    /// </summary>
    public const string LibraryFoldersGroupPath = "library:";

    /// <summary>
    /// The columns of an audio CD's tracks.
    /// </summary>
    public static readonly IReadOnlyList<FieldType> CdColumns = [FieldType.NbrOnAlbum, FieldType.Title, FieldType.Length];

    private static readonly string[] _networkFileSystems = ["nfs", "nfs4", "cifs", "smb3", "smbfs", "fuse.sshfs", "sshfs", "davfs", "fuse.davfs2"];
    private static readonly string[] _ejectPrograms = ["eject", "udisksctl", "umount"];
    private List<ComputerDrive>? _computerDrives;
    private CdDrives? _cdDrives;

    /// <summary>
    /// A drive of the Devices tree and the device the system knows it by.
    /// </summary>
    private record ComputerDrive(ComputerFolderEntry Entry, string Device);

    public ComputerViewSource ComputerViewSource { get; private set; } = new();

    /// <summary>
    /// The table's columns for a view: the CD columns for an audio CD, else the view type's.
    /// </summary>
    public static IReadOnlyList<FieldType> ViewContentColumns(UserSettings.UserSettings settings, ViewSource view) =>
        view is ComputerViewSource { IsAudioCd: true } ? CdColumns : ContentColumns(settings, view.Type);

    private CdDrives CdDrives => _cdDrives ??= new CdDrives(_serviceProvider.GetService<IOptions<LocalSoundOptions>>()?.Value.CdDriveStandInFolder);

    public bool IsLooseComputerTrack(Track track) =>
        !IsLibraryTrack(track.ID) && !(ComputerViewSource.IsAudioCd && ComputerViewSource.Tracks.Contains(track)) && File.Exists(track.FullFilePath)
        && MediaFolderWatcher.FindSourceFolder(Library?.TracksSourceFolders ?? [], track.FullFilePath) == null;

    /// <summary>
    /// Shows the folder's audio files, library tracks as the library has them.
    /// </summary>
    public bool TrySelectComputerFolder(string path)
    {
        if (!TryNormalizeFolderPath(path, out string folder) || !Directory.Exists(folder))
            return false;
        var known = new Dictionary<string, Track>(FolderPathComparer);
        lock (_libraryGate)
        {
            foreach (Track track in Library?.Tracks ?? [])
                known.TryAdd(track.FullFilePath, track);
        }

        List<Track> tracks;
        try
        {
            tracks = new DirectoryInfo(folder).EnumerateFiles("*", new EnumerationOptions { AttributesToSkip = FileAttributes.Hidden | FileAttributes.System })
                .Where(file => MediaFolderWatcher.MatchesExtension(file.Name, LibraryController.DefaultExtensions))
                .OrderBy(file => file.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(file => known.GetValueOrDefault(file.FullName) ?? Track.FromFile(file, null)).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
        ComputerViewSource = new ComputerViewSource { FolderPath = folder, Tracks = tracks };
        CurrentViewSource = ComputerViewSource;
        return true;
    }

    /// <summary>
    /// Shows the drive's CD; its tracks stay while the same drive is shown again.
    /// </summary>
    public bool TrySelectOpticalDrive(string path)
    {
        if (FindComputerDrive(path) is not { Entry.Kind: ComputerFolderKind.Optical } drive)
            return false;
        if (!ComputerViewSource.IsAudioCd || !FolderPathComparer.Equals(ComputerViewSource.FolderPath, drive.Entry.Path))
            ComputerViewSource = new ComputerViewSource { FolderPath = drive.Entry.Path, IsAudioCd = true };
        CurrentViewSource = ComputerViewSource;
        return true;
    }

    /// <summary>
    /// Reads the shown drive's table of contents into its tracks: numbered, titled by number, with
    /// their lengths; the stand-in's tracks are its WAV files.
    /// </summary>
    public void ReadSelectedOpticalDrive()
    {
        ComputerViewSource view = ComputerViewSource;
        if (!view.IsAudioCd || FindComputerDrive(view.FolderPath) is not { } drive)
            return;
        _readingShownOpticalDrive = true;
        try
        {
            CdToc? toc = CdDrives.ReadToc(drive.Device);
            view.Tracks = toc == null ? [] : toc.TrackOffsets.Select((_, index) => toc.FirstTrack + index).Select(number => new Track
            {
                FullFilePath = CdDrives.StandInTrackFile(drive.Device, number) ?? Path.Combine(drive.Entry.Path, $"Track{number:00}.cda"),
                Title = _multiLanguageService.GetValue("sources/computer/cdTrack", number.ToString()),
                NbrOnAlbum = number,
                LengthSeconds = toc.TrackSeconds(number - toc.FirstTrack),
            }).ToList();
        }
        finally
        {
            _readingShownOpticalDrive = false;
        }
        // An unreadable disc leaves the table empty rather than have it ask again.
        if (view.Tracks.Count > 0)
            _statusService.RefreshArea(Area.Content);
    }

    public void BeginReadSelectedOpticalDrive()
    {
        _readingShownOpticalDrive = true;
        Task.Run(() =>
        {
            try
            {
                ReadSelectedOpticalDrive();
            }
            catch (Exception ex)
            {
                _readingShownOpticalDrive = false;
                _logger.LogWarning(ex, "Couldn't read the CD");
            }
        });
    }

    public bool ComputerFolderExists(string path) => FindComputerDrive(path) != null || Directory.Exists(path);

    /// <summary>
    /// A real folder that no library folder takes in yet.
    /// </summary>
    public bool ComputerFolderCanAddToLibrary(string path) =>
        TryNormalizeFolderPath(path, out string folder) && Directory.Exists(folder) && !ComputerFolderHasAudioCd(folder)
        && Library?.TracksSourceFolders.Any(source => TryNormalizeFolderPath(source.AbsoluteFolderPath, out string root)
            && (FolderPathComparer.Equals(root, folder) || source.Recursive && MediaFolderWatcher.IsUnder(folder, root))) != true;

    public bool ComputerFolderCanCopyToLibrary(string path) => Directory.Exists(path) && !ComputerFolderHasAudioCd(path);

    public bool ComputerFolderHasAudioCd(string path) =>
        FindComputerDrive(path) is { Entry.Kind: ComputerFolderKind.Optical } drive && CdDrives.HasAudioCd(drive.Device);

    public bool CanEjectComputerDrive(string path) => FindComputerDrive(path) is { Entry.CanEject: true };

    /// <summary>
    /// Runs the first of eject, udisksctl and umount the system has; refused while the drive plays
    /// or a CD rips.
    /// </summary>
    public bool TryEjectComputerDrive(string path)
    {
        if (FindComputerDrive(path) is not { Entry.CanEject: true } drive
            || _serviceProvider.GetRequiredService<IPlayerService>().IsPlaying && CurrentPlayQueueTrack is { } playing && MediaFolderWatcher.IsUnder(playing.FullFilePath, drive.Entry.Path)
            || _serviceProvider.GetRequiredService<ICdRipService>().IsRipping)
            return false;
        string program = _ejectPrograms.First(name => FindProgram(name) != null);
        string[] arguments = program switch
        {
            "eject" => [drive.Device],
            "udisksctl" => ["unmount", "-b", drive.Device],
            _ => [drive.Entry.Path],
        };
        try
        {
            using Process process = Process.Start(new ProcessStartInfo(FindProgram(program)!, arguments) { RedirectStandardOutput = true, RedirectStandardError = true })!;
            process.WaitForExit();
            if (process.ExitCode != 0)
                return false;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or IOException)
        {
            return false;
        }
        RefreshComputerDrives(false);
        return true;
    }

    public List<ComputerFolderEntry> ListComputerFolders(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var entries = new List<ComputerFolderEntry>();
            foreach ((string folder, ComputerFolderKind kind) in new[] { (Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), ComputerFolderKind.Music), (DownloadsFolder(home), ComputerFolderKind.Downloads) })
            {
                if (folder.Length > 0 && Directory.Exists(folder))
                    entries.Add(new ComputerFolderEntry { Path = folder, Name = Path.GetFileName(folder), Kind = kind });
            }
            entries.AddRange(ComputerDrives().Select(drive => drive.Entry));
            if (Library?.TracksSourceFolders.Count > 0)
                entries.Add(new ComputerFolderEntry { Path = LibraryFoldersGroupPath, Name = _multiLanguageService.GetValue("sources/computer/libraryFolders"), Kind = ComputerFolderKind.Libraries, IsGroup = true });
            return entries;
        }

        if (path == LibraryFoldersGroupPath)
        {
            return (Library?.TracksSourceFolders.ToList() ?? []).Select(folder => new ComputerFolderEntry
            {
                Path = folder.AbsoluteFolderPath,
                Name = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder.AbsoluteFolderPath)),
                Kind = ComputerFolderKind.Library,
            }).ToList();
        }

        if (!Directory.Exists(path) || ComputerFolderHasAudioCd(path))
            return [];
        try
        {
            return new DirectoryInfo(path).EnumerateDirectories("*", new EnumerationOptions { AttributesToSkip = FileAttributes.Hidden | FileAttributes.System })
                .OrderBy(folder => folder.Name, StringComparer.CurrentCultureIgnoreCase)
                .Select(folder => new ComputerFolderEntry { Path = folder.FullName, Name = folder.Name }).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>
    /// Reads the drives again and tells the page; a rescan reads the shown CD again.
    /// </summary>
    public void RefreshComputerDrives(bool rescanOptical)
    {
        _computerDrives = ReadComputerDrives();
        Interlocked.Exchange(ref _computerDrivesChanged, 1);
        _statusService.NotifyChanged();
        if (rescanOptical && ComputerViewSource.IsAudioCd && CurrentViewSource == ComputerViewSource)
            BeginReadSelectedOpticalDrive();
    }

    private List<ComputerDrive> ComputerDrives() => _computerDrives ??= ReadComputerDrives();

    private ComputerDrive? FindComputerDrive(string path) =>
        TryNormalizeFolderPath(path, out string normalized) ? ComputerDrives().FirstOrDefault(drive => FolderPathComparer.Equals(drive.Entry.Path, normalized)) : null;

    /// <summary>
    /// The machine's drives: on Windows as DriveInfo has them; on Linux the root, the mounted
    /// block devices (removable by /sys/block/*/removable), network mounts and the CD drives; then
    /// the CD drive stand-in when one is set.
    /// </summary>
    private List<ComputerDrive> ReadComputerDrives()
    {
        var drives = new List<ComputerDrive>();
        bool canEject = !OperatingSystem.IsWindows() && _ejectPrograms.Any(name => FindProgram(name) != null);
        void Add(string path, string name, ComputerFolderKind kind, string device) => drives.Add(new ComputerDrive(new ComputerFolderEntry
        {
            Path = path, Name = name, Kind = kind, CanEject = canEject && kind is ComputerFolderKind.Removable or ComputerFolderKind.Optical,
        }, device));

        if (OperatingSystem.IsWindows())
        {
            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                ComputerFolderKind? kind = info.DriveType switch
                {
                    DriveType.Fixed => ComputerFolderKind.Fixed,
                    DriveType.Removable => ComputerFolderKind.Removable,
                    DriveType.Network => ComputerFolderKind.Network,
                    DriveType.CDRom => ComputerFolderKind.Optical,
                    _ => null,
                };
                string label = info.IsReady ? info.VolumeLabel : "";
                if (kind is { } known)
                    Add(info.RootDirectory.FullName, label.Length > 0 ? $"{label} ({info.Name.TrimEnd('\\')})" : info.Name, known, info.RootDirectory.FullName);
            }
        }
        else
        {
            var devices = new HashSet<string>();
            Add("/", "/", ComputerFolderKind.Fixed, "/");
            foreach (string[] mount in File.ReadLines("/proc/mounts").Select(line => line.Split(' ').Select(UnescapeMountField).ToArray()).Where(fields => fields.Length >= 3))
            {
                (string device, string folder, string type) = (mount[0], mount[1], mount[2]);
                ComputerFolderKind? kind = _networkFileSystems.Contains(type) ? ComputerFolderKind.Network
                    : folder == "/" || !device.StartsWith("/dev/", StringComparison.Ordinal) || device.StartsWith("/dev/loop", StringComparison.Ordinal) || type == "squashfs" || !devices.Add(device) ? null
                    : device.StartsWith("/dev/sr", StringComparison.Ordinal) || type is "iso9660" or "udf" ? ComputerFolderKind.Optical
                    : IsRemovableDevice(device) ? ComputerFolderKind.Removable : ComputerFolderKind.Fixed;
                if (kind is { } known && Directory.Exists(folder))
                    Add(folder, Path.GetFileName(folder), known, device);
            }
            // A CD drive with an audio CD or none has no mount.
            foreach (string block in Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block", "sr*").Order().ToArray() : Array.Empty<string>())
            {
                string device = "/dev/" + Path.GetFileName(block);
                if (devices.Add(device))
                    Add(device, Path.GetFileName(block), ComputerFolderKind.Optical, device);
            }
        }

        if (CdDrives.StandIn is { } standIn)
            drives.Add(new ComputerDrive(new ComputerFolderEntry { Path = standIn.Folder, Name = Path.GetFileName(standIn.Folder), Kind = ComputerFolderKind.Optical }, standIn.Folder));
        return drives;
    }

    /// <summary>
    /// /proc/mounts writes a space as \040, and other such characters the same way.
    /// </summary>
    private static string UnescapeMountField(string field) =>
        Regex.Replace(field, @"\\([0-7]{3})", match => ((char)Convert.ToInt32(match.Groups[1].Value, 8)).ToString());

    /// <summary>
    /// The removable flag of the device's disk (a partition's parent).
    /// </summary>
    private static bool IsRemovableDevice(string device) =>
        DiskOf(device) is { } disk && File.Exists(Path.Combine(disk, "removable")) && File.ReadAllText(Path.Combine(disk, "removable")).Trim() == "1";

    /// <summary>
    /// The device's disk folder under /sys/devices (a partition's parent); null when it has none.
    /// </summary>
    private static string? DiskOf(string device)
    {
        string name = Path.GetFileName(new FileInfo(device).ResolveLinkTarget(true)?.FullName ?? device);
        var block = new DirectoryInfo("/sys/class/block/" + name);
        if (!block.Exists)
            return null;
        string disk = block.ResolveLinkTarget(true)?.FullName ?? block.FullName;
        return File.Exists(Path.Combine(disk, "partition")) ? Path.GetDirectoryName(disk)! : disk;
    }

    /// <summary>
    /// The user's downloads folder: XDG_DOWNLOAD_DIR of the XDG user dirs on Linux, else Downloads
    /// in the home folder.
    /// </summary>
    private static string DownloadsFolder(string home)
    {
        string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } set ? set : Path.Combine(home, ".config");
        string file = Path.Combine(config, "user-dirs.dirs");
        string? line = !OperatingSystem.IsWindows() && File.Exists(file) ? File.ReadLines(file).FirstOrDefault(text => text.StartsWith("XDG_DOWNLOAD_DIR=", StringComparison.Ordinal)) : null;
        return line == null ? Path.Combine(home, "Downloads") : line["XDG_DOWNLOAD_DIR=".Length..].Trim('"').Replace("$HOME", home);
    }

    private static string? FindProgram(string name) =>
        (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
            .Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);
}
