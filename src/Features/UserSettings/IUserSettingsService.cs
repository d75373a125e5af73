using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.ViewModels;

namespace LorsaLio.LocalSound.Features.UserSettings;

/// <summary>
/// Numbering starts at 1, so a zero or default value is neither Top nor Bottom.
/// </summary>
public enum PlayerLocation
{
    Top = 1,
    Bottom
}

/// <summary>
/// Where the main navigation is drawn. Themes decide its default, so it is the themes that answer
/// for the choices left to the listener and for what an unknown stored value becomes.
/// </summary>
public enum MainNavLocation
{
    /// <summary>
    /// ThemeDefault is 0, so an unset or default value hands the choice to the theme.
    /// </summary>
    ThemeDefault,
    Left,
    Top
}

public interface IUserSettingsService
{
    #region Methods

    /// <summary>
    /// Reads the settings file from disk.
    /// </summary>
    void Load();

    /// <summary>
    /// Writes the settings file to disk.
    /// </summary>
    void Save();

    /// <summary>
    /// Stores the current playlist and saves it immediately so the next session can continue where this
    /// one left off.
    /// </summary>
    public void SavePlayQueue(SavedPlayQueue playQueue);

    #endregion

    #region Properties

    public UserSettings UserSettings { get; }

    /// <summary>
    /// The playlist saved by the previous session. Left empty when the settings file has none, which
    /// counts as no saved playlist at all.
    /// </summary>
    public SavedPlayQueue PlayQueue { get; }

    #endregion
}

public enum WindowState
{
    Restored,
    Maximized,
    Minimized
}

/// <summary>
/// How a library refresh follows the one before it.
/// </summary>
public enum LibrarySyncMode
{
    /// <summary>
    /// This is the zero value, so a default LibrarySyncMode means None.
    /// </summary>
    None,
    Delta,
    Full
}
