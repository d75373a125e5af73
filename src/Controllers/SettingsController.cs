/*
 * Serves the app settings popup and the main nav's Settings menu, reading and writing the one
 * UserSettings object held by the user settings service. A popup post first checks the
 * recent-library limit and maps the posted regional format onto a known culture name. It then
 * notes which settings change before overwriting them, saves once, and only after that runs the
 * follow-ups: culture and content refresh, media folder resync and news check. The appearance
 * actions change the layout or look and answer through Reload, which asks the status for a full
 * redraw.
 */
using System.Globalization;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Distribution;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The app settings popup and the main nav's Settings menu with its appearance entries.
/// </summary>
public class SettingsController(IUserSettingsService userSettingsService, IMultiLanguageService multiLanguageService, IStatusService statusService,
    IThemesService themesService, IAppWindow appWindow, MediaFolderWatcher mediaFolderWatcher, LoopbackSession loopbackSession,
    AppUpdateService appUpdateService, NoticeService noticeService) : Controller
{
    /// <summary>
    /// The popup shows this when no regional format is stored. Posted back, it is matched against
    /// RegionalFormats like any other name, and a name matching none is stored as null.
    /// </summary>
    public const string AutomaticRegionalFormat = "Automatic";

    /// <summary>
    /// Read through the service on every access, so every action changes and saves the same object.
    /// </summary>
    private UserSettings Settings => userSettingsService.UserSettings;

    [HttpGet]
    public IActionResult Index() => PartialView(CreateViewModel());

    /// <summary>
    /// Save keeps the popup open, showing what was saved; save and close answers the status.
    /// </summary>
    [HttpPost]
    public IActionResult Index(SettingsForm form)
    {
        // Cancel writes nothing and answers the status, as a closing save does.
        if (string.Equals(form.Button, "cancel", StringComparison.OrdinalIgnoreCase))
        {
            return Ok(statusService.GetStatusViewModel());
        }

        // The pattern is also true for a null limit, so an empty or out-of-range value is refused
        // before anything is written.
        if (form.RecentLibraryLimit is not (>= UserSettings.RecentLibraryLimitMinimum and <= UserSettings.RecentLibraryLimitMaximum))
        {
            // Built from the form, so the popup keeps what was typed next to the error.
            SettingsViewModel invalid = CreateViewModel(form);
            invalid.InvalidField = nameof(SettingsForm.RecentLibraryLimit);
            // The message is filled with the allowed minimum and maximum.
            invalid.Error = multiLanguageService.GetValue("mainNav/settings/recentLibraryLimit/invalid",
                UserSettings.RecentLibraryLimitMinimum.ToString(), UserSettings.RecentLibraryLimitMaximum.ToString());
            return PartialView(invalid);
        }

        // A case-insensitive match stores the culture's own spelling; for example "de-de" is
        // stored as "de-DE".
        string? regionalFormat = MultiLanguageService.RegionalFormats
            .FirstOrDefault(culture => string.Equals(culture.Name, form.RegionalFormat, StringComparison.OrdinalIgnoreCase))?.Name;
        // The three flags must be taken before the assignments below, which would make each
        // comparison equal.
        bool formatChanged = regionalFormat != Settings.RegionalFormat;
        bool watchChanged = form.WatchMediaFolders != Settings.WatchMediaFolders;
        // True only where news can be shown and the box goes from off to on.
        bool newsTurnedOn = noticeService.CanShowNews && form.ShowNews && !Settings.ShowNews;

        Settings.LibrarySyncModeAtStartup = form.LibrarySyncModeAtStartup;
        Settings.WatchMediaFolders = form.WatchMediaFolders;
        Settings.RecentLibraryLimit = form.RecentLibraryLimit.Value;
        // Called after the new limit is set, so it works with that value.
        Settings.TrimRecentLibraries();
        Settings.RegionalFormat = regionalFormat;
        Settings.AutoFetchAlbumCoversByID = form.AutoFetchAlbumCoversByID;
        Settings.AutoFetchAlbumCoversByTitleAndArtist = form.AutoFetchAlbumCoversByTitleAndArtist;
        Settings.AllowBrowserAccess = form.AllowBrowserAccess;
        // A hidden option is not posted: it keeps its value.
        if (appUpdateService.CanCheckForUpdates)
        {
            Settings.AutomaticallyCheckForUpdates = form.AutomaticallyCheckForUpdates;
        }
        if (noticeService.CanShowNews)
        {
            Settings.ShowNews = form.ShowNews;
        }
        // Saved once, before any of the follow-ups below run.
        userSettingsService.Save();

        if (formatChanged)
        {
            // The culture is applied before Content is refreshed, so the content is drawn with the
            // new format.
            multiLanguageService.ApplyCulture();
            statusService.RefreshArea(Area.Content);
        }
        if (watchChanged)
        {
            mediaFolderWatcher.Resync();
        }
        if (newsTurnedOn)
        {
            noticeService.Check();
        }
        // Staying open rebuilds the popup from Settings, not from the form, so it shows the stored
        // values, such as the normalized regional format.
        return PopupSave.Closes(form.Button) ? Ok(statusService.GetStatusViewModel()) : PartialView(CreateViewModel());
    }

    /// <summary>
    /// The main nav's Settings menu: the popup, then the appearance entries.
    /// </summary>
    public IActionResult MainNav()
    {
        // Any value other than Top counts as Left, so exactly one of the two entries is marked.
        MainNavLocation mainNav = Settings.MainNavLocation == MainNavLocation.Top ? MainNavLocation.Top : MainNavLocation.Left;
        // One entry per theme, marked where its code is the current theme's.
        var appearance = themesService.Themes.Keys.Select(code => new PlayerMenuItem
        {
            Text = multiLanguageService.GetValue("theme/" + code),
            Href = "/settings/theme?code=" + code,
            Selected = themesService.CurrentTheme.Code == code,
        }).ToList();
        // The link carries the opposite of the current flag, so a click toggles it: with
        // FollowSystemTheme on, it posts value=false.
        appearance.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance/followSystemTheme"), Href = "/settings/followsystemtheme?value=" + Flag(!Settings.FollowSystemTheme), Selected = Settings.FollowSystemTheme });
        appearance.Add(PlayerMenuItem.NewSeparator());
        appearance.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance/mainNavLeft"), Href = "/settings/movemainnav?value=Left", Selected = mainNav == MainNavLocation.Left });
        appearance.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance/mainNavTop"), Href = "/settings/movemainnav?value=Top", Selected = mainNav == MainNavLocation.Top });
        appearance.Add(PlayerMenuItem.NewSeparator());
        // Any location other than Bottom shows as Top, as MovePlayer stores it.
        appearance.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance/playerTop"), Href = "/settings/moveplayer?value=Top", Selected = Settings.PlayerLocation != PlayerLocation.Bottom });
        appearance.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance/playerBottom"), Href = "/settings/moveplayer?value=Bottom", Selected = Settings.PlayerLocation == PlayerLocation.Bottom });
        appearance.Add(PlayerMenuItem.NewSeparator());
        appearance.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance/miniPlayer"), Icon = "fa-compress", Href = "/settings/miniplayer" });

        var menu = new PlayerMenuViewModel();
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/settings/app"), Icon = "fa-cog", Href = "/settings", OpenInPopup = true });
        menu.Items.Add(new PlayerMenuItem { Text = multiLanguageService.GetValue("mainNav/appearance"), Icon = "fa-palette", Children = appearance });
        // Drawn with the Player's main nav partial, which also draws the player's menus.
        return PartialView("~/Views/Player/MainNavSound.cshtml", menu);
    }

    /// <summary>
    /// A theme chosen by name stops following the system's.
    /// </summary>
    [HttpPost]
    public IActionResult Theme(string code)
    {
        // A null code is looked up as an empty string; an unknown code answers 404.
        if (!themesService.Themes.TryGetValue(code ?? "", out Theme? theme))
        {
            return NotFound();
        }
        Settings.FollowSystemTheme = false;
        themesService.CurrentTheme = theme;
        return Reload();
    }

    [HttpPost]
    public IActionResult FollowSystemTheme(bool value)
    {
        Settings.FollowSystemTheme = value;
        userSettingsService.Save();
        return Reload();
    }

    [HttpPost]
    public IActionResult MoveMainNav(MainNavLocation value)
    {
        Settings.MainNavLocation = value;
        userSettingsService.Save();
        return Reload();
    }

    [HttpPost]
    public IActionResult MovePlayer(PlayerLocation value)
    {
        // Every value other than Bottom is stored as Top.
        Settings.PlayerLocation = value == PlayerLocation.Bottom ? PlayerLocation.Bottom : PlayerLocation.Top;
        userSettingsService.Save();
        return Reload();
    }

    /// <summary>
    /// Turns the window into the mini player; the player bar's endMini turns it back.
    /// </summary>
    [HttpPost]
    public IActionResult MiniPlayer()
    {
        appWindow.SetMiniPlayer(true);
        return Reload();
    }

    /// <summary>
    /// The page is drawn anew after a change of its layout or look.
    /// </summary>
    private IActionResult Reload()
    {
        // Area.Html asks for the whole page to be drawn anew, not one area.
        statusService.RefreshArea(Area.Html);
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The popup from the settings, or from a refused form, which keeps what was typed.
    /// </summary>
    private SettingsViewModel CreateViewModel(SettingsForm? form = null)
    {
        // The invariant culture has an empty name, so its English name is used as the label.
        CultureInfo system = MultiLanguageService.SystemCulture;
        // Typed values win over stored ones; RecentLibraryLimit and RegionalFormat test the form
        // for null, so a null typed there stays null, and a null format then shows Automatic.
        return new SettingsViewModel
        {
            LibrarySyncModeAtStartup = form?.LibrarySyncModeAtStartup ?? Settings.LibrarySyncModeAtStartup,
            RecentLibraryLimit = form != null ? form.RecentLibraryLimit : Settings.RecentLibraryLimit,
            WatchMediaFolders = form?.WatchMediaFolders ?? Settings.WatchMediaFolders,
            RegionalFormat = (form != null ? form.RegionalFormat : Settings.RegionalFormat) ?? AutomaticRegionalFormat,
            AutomaticRegionalFormat = string.IsNullOrEmpty(system.Name) ? system.EnglishName : system.NativeName,
            RegionalFormats = MultiLanguageService.RegionalFormats.Select(culture => new RegionalFormatOption { Name = culture.Name, Label = culture.NativeName }).ToList(),
            AllowBrowserAccess = form?.AllowBrowserAccess ?? Settings.AllowBrowserAccess,
            AutoFetchAlbumCoversByID = form?.AutoFetchAlbumCoversByID ?? Settings.AutoFetchAlbumCoversByID,
            AutoFetchAlbumCoversByTitleAndArtist = form?.AutoFetchAlbumCoversByTitleAndArtist ?? Settings.AutoFetchAlbumCoversByTitleAndArtist,
            AutomaticallyCheckForUpdates = form?.AutomaticallyCheckForUpdates ?? Settings.AutomaticallyCheckForUpdates,
            CanCheckForUpdates = appUpdateService.CanCheckForUpdates,
            ShowNews = form?.ShowNews ?? Settings.ShowNews,
            CanShowNews = noticeService.CanShowNews,
            ShowBrowserAddress = Settings.AllowBrowserAccess,
            LoopbackAddress = loopbackSession.GetReadyCheckUrl(Program.Port),
        };
    }

    /// <summary>
    /// Lowercase, unlike bool.ToString's "True", for the query string.
    /// </summary>
    private static string Flag(bool value) => value ? "true" : "false";
}
