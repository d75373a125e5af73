/*
 * Serves the playlist popups and actions. Each action answers either a partial view that
 * re-renders a popup or the status view model once the work is done. The name and dynamic editors
 * post a Button value that decides whether they save, close or re-render with the posted values.
 * The dynamic editor sends its whole rule list back on each round trip and rebuilds it from the
 * form. Import and export use the native file dialogs, and WriteM3u is static, so a caller can
 * pass a location function to point entries at copies of the files.
 */
using System.Text;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The playlists' popups, context menu and edits, and M3U import and export.
/// </summary>
public class PlayListController(ILibraryService libraryService, IUserSettingsService userSettingsService, IStatusService statusService,
    IMultiLanguageService multiLanguageService, INativeDialogService nativeDialogService) : Controller
{
    /// <summary>
    /// Set on every dynamic editor model, including the ones rebuilt from a post, so the popup
    /// keeps its id.
    /// </summary>
    public const string DynamicPopupID = "dynamicPlayList";
    /// <summary>
    /// A single filter holding both extensions, shared by the open and save dialogs.
    /// </summary>
    private static readonly (string Name, string[] Extensions)[] _m3uFilters = [("M3U playlist", ["m3u", "m3u8"])];

    /// <summary>
    /// Names a new playlist of the selected tracks.
    /// </summary>
    [HttpGet]
    public IActionResult New(int? selection, string? ids) => PartialView("Name", new PlayListNameViewModel
    {
        Selection = selection,
        TrackIDs = ids ?? "",
    });

    /// <summary>
    /// An unknown id answers 404; setting Id puts the Name post in rename mode.
    /// </summary>
    [HttpGet]
    public IActionResult Rename(string id) => FindPlayList(id) is { } playList
        ? PartialView("Name", new PlayListNameViewModel { Id = id, Name = playList.Name, IsRename = true })
        : NotFound();

    [HttpPost]
    public IActionResult Name(PlayListForm form)
    {
        // A closing button other than saveAndClose leaves without saving.
        if (PopupSave.Closes(form.Button) && !string.Equals(form.Button, "saveAndClose", StringComparison.OrdinalIgnoreCase))
        {
            return Ok(statusService.GetStatusViewModel());
        }
        // New never sets Id, so a non-empty Id means rename.
        bool rename = !string.IsNullOrEmpty(form.Id);
        // A blank name or no library re-renders with the posted values and an error, so nothing
        // typed is lost.
        if (string.IsNullOrWhiteSpace(form.Name) || !libraryService.HasLibrary)
        {
            return PartialView("Name", new PlayListNameViewModel
            {
                Id = form.Id ?? "", Name = form.Name ?? "", TrackIDs = form.TrackIDs ?? "", Selection = form.Selection, IsRename = rename,
                NameInvalid = true, Error = multiLanguageService.GetValue("playList/nameMissing"),
            });
        }
        if (rename)
        {
            libraryService.RenamePlayList(form.Id, form.Name);
        }
        else
        {
            // The new playlist gets the tracks of the kept selection or of the posted ids.
            libraryService.CreatePlayList(form.Name, libraryService.SelectedTrackIDs(form.Selection, form.TrackIDs));
        }
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpGet]
    public IActionResult Delete(string id) => FindPlayList(id) is { } playList
        ? PartialView(new PlayListDeleteViewModel { Id = id, Name = playList.Name })
        : NotFound();

    [HttpPost]
    public IActionResult Delete(PlayListForm form)
    {
        // Only the "delete" button, in any case, deletes; any other button just closes.
        if (string.Equals(form.Button, "delete", StringComparison.OrdinalIgnoreCase))
        {
            libraryService.DeletePlayList(form.Id);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The dynamic playlist editor: a new one, or the one given.
    /// </summary>
    [HttpGet]
    public IActionResult Dynamic(string? id)
    {
        // No id opens an empty editor; an unknown id does the same.
        PlayList? playList = id == null ? null : FindPlayList(id);
        return PartialView(new DynamicPlayListViewModel
        {
            PopupID = DynamicPopupID,
            Id = playList?.ID ?? "",
            Name = playList?.Name ?? "",
            IsEdit = playList != null,
            LimitEnabled = playList?.LimitEnabled ?? false,
            LimitQuantity = playList is { LimitQuantity: > 0 } ? playList.LimitQuantity.ToString() : "25",
            LimitUnit = playList?.LimitUnit ?? PlayListLimitUnit.Tracks,
            PickMethod = playList?.PickMethod ?? PlayListPickMethod.Random,
            Rules = (playList?.Rules ?? [new ContentColumnFilter { FieldType = FieldType.Genre }]).Select((rule, index) => RuleViewModel(rule, index)).ToList(),
        });
    }

    [HttpPost]
    public IActionResult Dynamic(DynamicPlayListForm form)
    {
        // The rules are rebuilt from the posted rows on every round trip, with null fields turned
        // into empty strings.
        List<ContentColumnFilter> rules = (form.Rules ?? []).Select(rule => new ContentColumnFilter
        {
            FieldType = (FieldType)rule.FieldTypeNbr,
            Text = rule.Text ?? "",
            Exact = rule.Exact ?? "",
            From = rule.From ?? "",
            To = rule.To ?? "",
            Selected = rule.Selected?.Select(value => value ?? "").ToList() ?? [],
        }).ToList();
        if (string.Equals(form.Button, "addRule", StringComparison.OrdinalIgnoreCase))
        {
            // addRule appends a Genre rule and re-renders.
            rules.Add(new ContentColumnFilter { FieldType = FieldType.Genre });
        }
        else if (form.Button?.StartsWith("removeRule:", StringComparison.OrdinalIgnoreCase) == true && int.TryParse(form.Button["removeRule:".Length..], out int removed) && removed < rules.Count)
        {
            // "removeRule:2" removes the third rule; an index past the end is ignored.
            rules.RemoveAt(removed);
        }
        else if (PopupSave.Closes(form.Button) && !string.Equals(form.Button, "saveAndClose", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(form.Button, "changeField", StringComparison.OrdinalIgnoreCase))
        {
            // Closing buttons other than saveAndClose and changeField leave without saving.
            return Ok(statusService.GetStatusViewModel());
        }

        // The model is rebuilt from the form so that edits survive the re-render.
        var model = new DynamicPlayListViewModel
        {
            PopupID = DynamicPopupID,
            Id = form.Id ?? "",
            Name = form.Name ?? "",
            IsEdit = !string.IsNullOrEmpty(form.Id),
            LimitEnabled = form.LimitEnabled,
            LimitQuantity = form.LimitQuantity ?? "",
            LimitUnit = form.LimitUnit,
            PickMethod = form.PickMethod,
            Rules = rules.Select((rule, index) => RuleViewModel(rule, index)).ToList(),
        };
        if (!string.Equals(form.Button, "saveAndClose", StringComparison.OrdinalIgnoreCase))
        {
            // addRule, removeRule, changeField and the other buttons that do not save all end
            // here.
            return PartialView(model);
        }

        model.NameInvalid = string.IsNullOrWhiteSpace(form.Name);
        // The quantity is checked only when the limit is on; "0" or "abc" are invalid.
        model.LimitQuantityInvalid = form.LimitEnabled && !(int.TryParse(form.LimitQuantity, out int quantity) && quantity > 0);
        if (model.NameInvalid || model.LimitQuantityInvalid || model.Rules.Any(rule => rule.ErrorKey != null))
        {
            // Only the first failure shows, checked in the order name, limit, rules; rule errors
            // come from each row's ErrorKey.
            model.Error = multiLanguageService.GetValue(model.NameInvalid ? "playList/nameMissing" : model.LimitQuantityInvalid ? "playList/limitInvalid" : "playList/ruleInvalid");
            return PartialView(model);
        }
        // An empty id creates the playlist. An unparsed quantity is saved as 0, which can only
        // pass validation when the limit is off.
        libraryService.SaveDynamicPlayList(string.IsNullOrEmpty(form.Id) ? null : form.Id, form.Name, rules, form.LimitEnabled,
            int.TryParse(form.LimitQuantity, out int limit) ? limit : 0, form.LimitUnit, form.PickMethod);
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The rail's context menu of a playlist.
    /// </summary>
    public IActionResult ContextNav(string id) => FindPlayList(id) != null
        ? PartialView(new PlayListContextNavViewModel { ID = id })
        : NotFound();

    /// <summary>
    /// Plays the playlist from its start and shows it: the answer is its view, at its own address.
    /// </summary>
    [HttpPost]
    public IActionResult Play(string id, [FromServices] Features.Player.IPlayerService playerService)
    {
        if (FindPlayList(id) is { } playList)
        {
            // The view source is set and copied into the queue before playing, so the queue's
            // current track comes from this playlist.
            libraryService.CurrentViewSource = playList;
            libraryService.CopyCurrentViewSourceToPlayQueue();
            playerService.PlayCurrentQueueTrack();
            // The id is escaped for the query string; an unknown id only returns the status.
            return Redirect("/sources/playlist?id=" + Uri.EscapeDataString(id));
        }
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Add(string id, int? selection, string? ids)
    {
        libraryService.AddTracksToPlayList(id, libraryService.SelectedTrackIDs(selection, ids));
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Removes the selected rows of the shown playlist.
    /// </summary>
    [HttpPost]
    public IActionResult Remove(TrackSelectionForm form)
    {
        // The content area is refreshed only when the removal changed something.
        if (libraryService.RemovePlayListTracks(libraryService.SelectedIndexes(null, form.Indexes)))
        {
            statusService.RefreshArea(Area.Content);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Order(string? indexes, PlayListOrderForm form)
    {
        // The form's list is used when present, else the raw comma string.
        if (libraryService.MovePlayListTracks(form.Indexes is { Count: > 0 } ? form.Indexes : TrackSelection.ParseIndexes(indexes), form.InsertBefore))
        {
            statusService.RefreshArea(Area.Content);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult ManualOrder(string id)
    {
        // Drops the view sort so the playlist shows in its own order.
        libraryService.ClearPlayListViewSort(id);
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Picks a new random subset of a dynamic playlist.
    /// </summary>
    [HttpPost]
    public IActionResult Recalculate(string id)
    {
        if (FindPlayList(id) is { CanRecalculateRandom: true } playList)
        {
            // A new seed between 1 and int.MaxValue - 1, since Next's upper bound is exclusive;
            // the subset is then recalculated and saved.
            playList.RandomSeed = Random.Shared.Next(1, int.MaxValue);
            libraryService.RecalculateDynamicPlayList(id);
            libraryService.Save();
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The rail's playlists group opened or closed.
    /// </summary>
    [HttpPost]
    public IActionResult Toggle(bool open)
    {
        // The group's state is kept in the user settings.
        userSettingsService.UserSettings.SourcesPlayListsOpen = open;
        userSettingsService.Save();
        return Ok(statusService.GetStatusViewModel());
    }

    public IActionResult Import()
    {
        // A cancelled dialog gives null, and without a library nothing is imported.
        string? path = nativeDialogService.ShowOpenFile(multiLanguageService.GetValue("playList/import"), "", _m3uFilters);
        if (path != null && libraryService.HasLibrary)
        {
            PlayList playList = libraryService.ImportM3uPlayList(path, out int imported, out int skipped);
            // A warning when any entry was skipped.
            statusService.AddMessage(skipped > 0 ? MessageType.Warning : MessageType.Success,
                multiLanguageService.GetValue("playList/imported", playList.Name, imported.ToString(), skipped.ToString()));
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Writes the playlist, or the shown one, as an M3U file the user picks.
    /// </summary>
    public IActionResult Export(string? id)
    {
        // Without an id, the shown view's playlist is exported when the view is a playlist.
        id ??= (libraryService.CurrentViewSource as PlayList)?.ID;
        if (id == null || FindPlayList(id) is not { } playList)
        {
            return Ok(statusService.GetStatusViewModel());
        }
        string? path = nativeDialogService.ShowSaveFile(multiLanguageService.GetValue("playList/export"), playList.Name + ".m3u", _m3uFilters);
        if (path != null)
        {
            // The bool result is not checked here; skipped goes into the message.
            WriteM3u(libraryService, id, path, out int skipped);
            statusService.AddMessage(MessageType.Success, multiLanguageService.GetValue("playList/exported", playList.Name, path, skipped.ToString()));
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// An extended M3U of the playlist's files, relative to the file's folder where they can be;
    /// location gives a copy's path instead, or null to leave the track out.
    /// </summary>
    public static bool WriteM3u(ILibraryService libraryService, string id, string path, out int skipped, Func<Track, string?>? location = null)
    {
        if (!libraryService.TryGetPlayListExportTracks(id, out IReadOnlyList<Track> tracks, out skipped))
        {
            // Nothing is written when the tracks cannot be had.
            return false;
        }
        // Entries are made relative to the folder of the M3U file itself.
        string folder = Path.GetDirectoryName(Path.GetFullPath(path))!;
        var text = new StringBuilder("#EXTM3U\n");
        foreach (Track track in tracks)
        {
            // Without location each track's own path is used; a location that returns null leaves
            // the track out.
            if ((location == null ? track.FullFilePath : location(track)) is not { } file)
                continue;
            string relative = Path.GetRelativePath(folder, file);
            // When no relative path exists, as on another drive, GetRelativePath returns a rooted
            // path, so the full path is written. With the list in C:\Music\Lists, C:\Music\A\b.mp3
            // becomes ..\A\b.mp3. Length is cut to whole seconds, so 215.7 gives 215.
            text.Append($"#EXTINF:{(int)track.LengthSeconds},{track.Caption}\n{(Path.IsPathRooted(relative) ? file : relative)}\n");
        }
        // UTF-8 without a byte order mark.
        System.IO.File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        return true;
    }

    /// <summary>
    /// Null when there is no library or no match.
    /// </summary>
    private PlayList? FindPlayList(string id) => libraryService.Library?.PlayLists.FirstOrDefault(playList => playList.ID == id);

    /// <summary>
    /// A rule row: the column filter editor under the rule's own input names.
    /// </summary>
    private ContentColumnFilterViewModel RuleViewModel(ContentColumnFilter rule, int index)
    {
        ContentColumnFilterViewModel model = SourcesController.FilterEditor(rule, libraryService.GetLibraryTracks(), multiLanguageService);
        // The prefixes bind the row's inputs to Rules[index] of the posted form, so index 1 gives
        // "Rules[1]." and ids starting "rule1".
        model.InputNamePrefix = $"Rules[{index}].";
        model.InputIdPrefix = $"rule{index}";
        model.HideTextLabel = true;
        return model;
    }
}
