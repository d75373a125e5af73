using System.Text.Json;
using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UserSettings;

/// <summary>
/// Keeps the user's settings and the saved play queue as JSON files in the user folder.
/// </summary>
public class UserSettingsService : IUserSettingsService
{
    private const string SettingsFileName = "settings.json";
    private const string PlayQueueFileName = "playqueue.json";
    private static readonly JsonSerializerOptions _jsonOptions = new() { WriteIndented = true };
    private readonly object _gate = new();

    public UserSettingsService()
    {
        Load();
    }

    public UserSettings UserSettings { get; private set; } = new();

    public SavedPlayQueue PlayQueue { get; private set; } = new();

    /// <summary>
    /// $XDG_CONFIG_HOME/LocalSound (else ~/.config/LocalSound) on Linux, %APPDATA%\LocalSound on
    /// Windows; created when missing.
    /// </summary>
    public static string GetUserFolder()
    {
        string config = OperatingSystem.IsWindows()
            ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
            : Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } xdg
                ? xdg
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
        string folder = Path.Combine(config, "LocalSound");
        Directory.CreateDirectory(folder);
        return folder;
    }

    public void Load()
    {
        lock (_gate)
        {
            UserSettings = Read<UserSettings>(SettingsFileName) ?? new UserSettings();
            UserSettings.TrimRecentLibraries();
            PlayQueue = Read<SavedPlayQueue>(PlayQueueFileName) ?? new SavedPlayQueue();
        }
    }

    public void Save()
    {
        lock (_gate)
        {
            Write(SettingsFileName, UserSettings);
        }
    }

    public void SavePlayQueue(SavedPlayQueue playQueue)
    {
        lock (_gate)
        {
            PlayQueue = playQueue;
            Write(PlayQueueFileName, playQueue);
        }
    }

    private static T? Read<T>(string fileName) where T : class
    {
        string path = Path.Combine(GetUserFolder(), fileName);
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), _jsonOptions) : null;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // A damaged file starts over from the defaults rather than stopping the program.
            ExceptionHandlerService.ExceptionLogFile.logException(ex);
            return null;
        }
    }

    /// <summary>
    /// Writes to a temporary file first, so a crash mid-write never leaves half a file.
    /// </summary>
    private static void Write<T>(string fileName, T value)
    {
        string path = Path.Combine(GetUserFolder(), fileName);
        string temporary = path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(value, _jsonOptions));
        File.Move(temporary, path, true);
    }
}
