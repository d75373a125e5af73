/*
 * Exposes the player's actions as MVC endpoints. Most actions hand off to the player, user
 * settings, library or window service, then return a freshly built status view model, so the
 * client gets the updated state in the same response. Loop, random, mute and volume changes are
 * saved right after they are applied. StartOrContinue and Pause set IsPlaying on the returned
 * model themselves rather than relying on what the status service reports. Index and the two menu
 * actions return partial views instead.
 */
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.ViewModels;

using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

public class PlayerController(IPlayerService playerService, IUserSettingsService userSettingsService, ILibraryService libraryService, IStatusService statusService, IMultiLanguageService language, IAppWindow appWindow) : Controller
{
  #region Fields

  private readonly IPlayerService _playerService = playerService;
  private readonly IUserSettingsService _userSettingsService = userSettingsService;
  private readonly ILibraryService _libraryService = libraryService;
  private readonly IStatusService _statusService = statusService;
  private readonly IMultiLanguageService _language = language;

  #endregion Fields

  public IActionResult Index() => PartialView();

  [NotWhileReorganizing]
  public IActionResult StartOrContinue()
  {
    bool play = _playerService.StartOrContinue();
    var status = _statusService.GetStatusViewModel();
    // IsPlaying is forced to true only when the service reports playback and a current queue track
    // exists. Otherwise the status is returned exactly as the status service built it.
    if(play && _libraryService.CurrentPlayQueueTrack != null)
    {
      status.Player.IsPlaying = true;
    }

    return Ok(status);
  }

  public IActionResult Pause()
  {
    _playerService.Pause();
    var status = _statusService.GetStatusViewModel();
    // The returned status always shows IsPlaying as false, whatever the status service reported.
    status.Player.IsPlaying = false;

    return Ok(status);
  }

  [NotWhileReorganizing]
  public IActionResult Previous()
  {
    _playerService.Previous();

    return Ok(_statusService.GetStatusViewModel());
  }

  [NotWhileReorganizing]
  public IActionResult Next()
  {
    _playerService.Next();

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult Loop(bool value)
  {
    _userSettingsService.UserSettings.PlayerLoop = value;
    _userSettingsService.Save();

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult Random(bool value)
  {
    _userSettingsService.UserSettings.PlayerRandom = value;
    _userSettingsService.Save();
    // The queue is reshuffled only when random is switched on. Switching it off leaves the current
    // queue order as it is.
    if(value)
    {
      _libraryService.ReShufflePlayQueue();
    }

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult Position(float value)
  {
    _playerService.PositionPercent = value;

    return Ok(_statusService.GetStatusViewModel());
  }

  [NotWhileReorganizing]
  public IActionResult Rating(byte value)
  {
    var currentTrack = _libraryService.CurrentPlayQueueTrack;
    // With no current track, or a track that is not in the library, nothing is written and the
    // unchanged status is returned.
    if(currentTrack == null || !_libraryService.IsLibraryTrack(currentTrack.ID))
    {
      return Ok(_statusService.GetStatusViewModel());
    }
    // The rating is written to the track's tags and the library is saved. RefreshTrack then runs
    // so that the status built next shows the new rating.
    currentTrack.Rating = value;
    currentTrack.SaveTags();
    _libraryService.Save();

    _statusService.RefreshTrack(currentTrack);

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult Mute(bool value)
  {
    _playerService.Mute = value;
    _userSettingsService.Save();

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult Volume(float value)
  {
    // Any volume change also clears mute, so for example Volume(0.5) on a muted player unmutes it.
    _playerService.Mute = false;
    _playerService.VolumePercent = value;
    _userSettingsService.Save();

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult OutputDevice(string id)
  {
    _playerService.SelectOutputDevice(id);

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult Pin(bool value)
  {
    appWindow.SetMiniPlayerPinned(value);

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult EndMini()
  {
    appWindow.SetMiniPlayer(false);
    // The Html area is refreshed after leaving the mini player.
    _statusService.RefreshArea(Area.Html);

    return Ok(_statusService.GetStatusViewModel());
  }

  public IActionResult MainNavSound() => PartialView(PlayerMenuViewModel.Create(_playerService, _userSettingsService, _libraryService, _language));

  /// <summary>
  /// This builds the same view model as MainNavSound and differs only in the partial view it
  /// renders.
  /// </summary>
  public IActionResult ContextNav() => PartialView(PlayerMenuViewModel.Create(_playerService, _userSettingsService, _libraryService, _language));
}
