/*
 * Answers the content requests behind the Sources rail. Each view action makes its view source
 * current through Show, then asks the library service for one page of tracks or cards from skip on
 * and records the counts on the status service. Sort, search, filter and column actions work on
 * the current view source, or on the library's when none is set. They answer with the status view
 * model, not with markup. The static helpers build card models whose links carry the query
 * parameters that Artist, Album, Genre and Tracks read back, and the column filter editor.
 */
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Forms;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

/// <summary>
/// The Sources rail and the content views behind its links: track tables, card grids and their
/// detail pages, with their search, filters, sort and columns.
/// </summary>
public partial class SourcesController(ILibraryService libraryService, IUserSettingsService userSettingsService, IStatusService statusService,
    IMultiLanguageService multiLanguageService, IPlayerService playerService) : Controller
{
    /// <summary>
    /// Rows per track request; skip counts rows, so skip=200 asks for the second page.
    /// </summary>
    public const int PageSize = 200;
    /// <summary>
    /// Cards per request in the genre, artist and album grids.
    /// </summary>
    public const int CardPageSize = 60;

    public IActionResult Index() => PartialView();

    public IActionResult Library(int skip = 0) => ShowTracks(libraryService.LibraryViewSource, skip);

    public IActionResult PlayQueue(int skip = 0) => ShowTracks(libraryService.PlayQueue, skip);

    public IActionResult PlayList(string id, int skip = 0)
    {
        // Found by ID in the library's lists; with no library or an unknown ID the answer is 404.
        PlayList? playList = libraryService.Library?.PlayLists.FirstOrDefault(list => list.ID == id);
        return playList == null ? NotFound() : ShowTracks(playList, skip);
    }

    /// <summary>
    /// The library's table narrowed to a card's artist, genre or album.
    /// </summary>
    public IActionResult Tracks(bool byArtist, string? artist, bool unknownArtist, bool byGenre, string? genre, bool unknownGenre,
        bool byAlbum, string? album, bool unknownAlbum)
    {
        // The focus is stored on the library service; the library table is then shown from its
        // first row.
        libraryService.OpenTrackFocus(byArtist, artist, unknownArtist, byGenre, genre, unknownGenre, byAlbum, album, unknownAlbum);
        return Library();
    }

    /// <summary>
    /// Drops the focus, or one column of it; the answer is the library's table at its own address,
    /// as the card's address would open the focus again.
    /// </summary>
    [HttpPost]
    public IActionResult ClearFocus(FieldType? field)
    {
        // With a field, only that column of the focus is dropped; without one, all of it.
        if (field is { } column)
            libraryService.ClearTrackFocus(column);
        else
            libraryService.ClearTrackFocus();
        return Redirect("/sources/library");
    }

    /// <summary>
    /// The rows of the shown table, from skip on; the albums' view shows the open album's.
    /// </summary>
    public IActionResult Rows(int skip = 0)
    {
        // With no current view, the library's rows are given. The albums view gets all of the open
        // album's tracks, and skip is ignored.
        ViewSource view = libraryService.CurrentViewSource ?? libraryService.LibraryViewSource;
        return PartialView("TrackRows", view is AlbumsViewSource ? AlbumTable() : TrackTable(view, skip));
    }

    public IActionResult Genres(int skip = 0)
    {
        Show(libraryService.GenresViewSource);
        List<GenreCard> cards = libraryService.GetGenreCards(libraryService.GenresViewSource, skip, CardPageSize, out int total);
        // Each track adds one key per genre, and a track with none adds "" for Unknown. Keys are
        // lowercased, so "Rock" and "rock" count as one card.
        CountCards(total, tracks => tracks.SelectMany(track => track.Genres.DefaultIfEmpty("")).Select(genre => genre.ToLowerInvariant()));
        return PartialView("Genres", new GenresContentViewModel { Genres = cards, Skipped = skip, Total = total });
    }

    public IActionResult Artists(int skip = 0)
    {
        Show(libraryService.ArtistsViewSource);
        List<ArtistCard> cards = libraryService.GetArtistCards(libraryService.ArtistsViewSource, skip, CardPageSize, out int total);
        // One key per track, its artist lowercased.
        CountCards(total, tracks => tracks.Select(track => LibraryService.ArtistOf(track).ToLowerInvariant()));
        return PartialView("Artists", new ArtistsContentViewModel { Artists = cards, Skipped = skip, Total = total });
    }

    public IActionResult Albums(int skip = 0)
    {
        Show(libraryService.AlbumsViewSource);
        List<AlbumCard> cards = libraryService.GetAlbumCards(libraryService.AlbumsViewSource, skip, CardPageSize, out int total);
        // Artist and trimmed album are joined by a newline, so an album title shared by two
        // artists counts as two cards.
        CountCards(total, tracks => tracks.Select(track => LibraryService.ArtistOf(track).ToLowerInvariant() + "\n" + track.Album.Trim().ToLowerInvariant()));
        return PartialView("Albums", new AlbumsContentViewModel { Albums = cards, Skipped = skip, Total = total, ShowArtist = true });
    }

    public IActionResult Genre(string? name, bool unknown, int skip = 0)
    {
        // The genres view stays current; an unknown genre answers 404 before its artists are read.
        Show(libraryService.GenresViewSource);
        GenreCard? card = libraryService.GetGenreCard(libraryService.GenresViewSource, name ?? "", unknown);
        if (card == null)
            return NotFound();
        // Only the artists within that genre, paged by CardPageSize.
        List<ArtistCard> artists = libraryService.GetArtistCards(libraryService.GenresViewSource, skip, CardPageSize, out int total, name, unknown);
        return PartialView("Genre", new GenreDetailViewModel { Genre = card, Artists = new ArtistsContentViewModel { Artists = artists, Skipped = skip, Total = total } });
    }

    public IActionResult Artist(string? name, bool unknown, int skip = 0)
    {
        Show(libraryService.ArtistsViewSource);
        ArtistCard? card = libraryService.GetArtistCard(libraryService.ArtistsViewSource, name ?? "", unknown);
        if (card == null)
            return NotFound();
        // This overload takes the artist before skip and size.
        List<AlbumCard> albums = libraryService.GetAlbumCards(libraryService.ArtistsViewSource, name, unknown, skip, CardPageSize, out int total);
        return PartialView("Artist", new ArtistDetailViewModel { Artist = card, Albums = new AlbumsContentViewModel { Albums = albums, Skipped = skip, Total = total } });
    }

    public IActionResult Album(string? artist, bool unknownArtist, string? album, bool unknownAlbum, bool any)
    {
        AlbumsViewSource view = libraryService.AlbumsViewSource;
        // The album is looked up first, so a 404 leaves the view's open album as it was.
        AlbumCard? card = libraryService.GetAlbumCard(artist, unknownArtist, album, unknownAlbum, any);
        if (card == null)
            return NotFound();
        (view.OpenArtist, view.OpenUnknownArtist, view.OpenAlbum, view.OpenUnknownAlbum, view.OpenAnyArtist) = (artist, unknownArtist, album, unknownAlbum, any);
        Show(view);
        return PartialView("Album", new AlbumDetailViewModel
        {
            ArtistName = artist ?? "",
            ArtistUnknown = unknownArtist,
            AnyArtist = any,
            Album = card,
            Tracks = AlbumTable(),
        });
    }

    /// <summary>
    /// Sorts the shown view by a column; the same column again turns the direction.
    /// </summary>
    [HttpPost]
    public IActionResult Sort(FieldType field)
    {
        ViewSource view = libraryService.CurrentViewSource ?? libraryService.LibraryViewSource;
        if (view is PlayList playList)
        {
            // A playlist keeps its own sort, apart from the view filter.
            bool sorted = libraryService.TryGetPlayListViewSort(playList, out FieldType listField, out SortDirection listDirection);
            // Descending only when the list is sorted ascending by the same field, otherwise
            // ascending. Sorted by Title ascending, Title turns it descending, a second Title
            // turns it ascending, and Artist gives Artist ascending.
            libraryService.SetPlayListViewSort(playList.ID, field, sorted && listField == field && listDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending);
            return Ok(statusService.GetStatusViewModel());
        }
        ViewSourceType type = view.Type;
        ContentViewFilter filter = libraryService.GetContentViewFilter(type);
        // The direction is chosen before SortField is overwritten, as it compares with the old
        // field.
        filter.SortDirection = filter.SortField == field && filter.SortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
        filter.SortField = field;
        libraryService.SyncContentFilterPage(type);
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Search(ContentSearchForm form)
    {
        // The search is stored for the shown view's type.
        libraryService.SetContentSearch((libraryService.CurrentViewSource ?? libraryService.LibraryViewSource).Type, form.Search ?? "");
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The filter popup of a column of the shown view.
    /// </summary>
    [HttpGet]
    public IActionResult Filter(FieldType field)
    {
        ViewSource view = libraryService.CurrentViewSource ?? libraryService.LibraryViewSource;
        // A column with no stored filter opens as an empty one.
        ContentColumnFilter stored = libraryService.GetContentViewFilter(view.Type).ColumnFilters.FirstOrDefault(filter => filter.FieldType == field) ?? new ContentColumnFilter { FieldType = field };
        return PartialView(FilterViewModel(view, stored));
    }

    [HttpPost]
    public IActionResult Filter(ContentFilterForm form)
    {
        ViewSource view = libraryService.CurrentViewSource ?? libraryService.LibraryViewSource;
        // The posted number is cast to FieldType as it comes.
        var field = (FieldType)form.FieldTypeNbr;
        var filter = new ContentColumnFilter
        {
            FieldType = field,
            Text = form.Text ?? "",
            Exact = form.Exact ?? "",
            From = form.From ?? "",
            To = form.To ?? "",
            // The Unknown choice posts an empty value, which binds as null.
            Selected = form.Selected?.Select(value => value ?? "").ToList() ?? [],
        };
        // Clear replaces the posted values with an empty filter, which then takes the same check
        // and save.
        if (string.Equals(form.Button, "clear", StringComparison.OrdinalIgnoreCase))
        {
            filter = new ContentColumnFilter { FieldType = field };
        }

        ContentColumnFilterViewModel model = FilterViewModel(view, filter);
        // Values that don't parse show the popup again with their flags, and nothing is stored.
        if (model.ErrorKey != null)
        {
            return PartialView(model);
        }
        libraryService.SetContentColumnFilter(view.Type, field, filter);
        return Ok(statusService.GetStatusViewModel());
    }

    [HttpGet]
    public IActionResult Columns()
    {
        ViewSourceType type = (libraryService.CurrentViewSource ?? libraryService.LibraryViewSource).Type;
        // The checked columns come from the user settings, the choices from every column the view
        // type has.
        IReadOnlyList<FieldType> shown = LibraryService.ContentColumns(userSettingsService.UserSettings, type);
        return PartialView(new ContentColumnsViewModel
        {
            ViewSourceType = type,
            Columns = LibraryService.ViewColumns(type).Select(field => new ContentColumnChoiceViewModel { FieldType = field, Checked = shown.Contains(field) }).ToList(),
        });
    }

    [HttpPost]
    public IActionResult Columns(ContentColumnsForm form)
    {
        // The content is redrawn only when SetContentColumns returns true.
        if (libraryService.SetContentColumns((ViewSourceType)form.ViewSourceTypeNbr, (form.FieldTypeNbrs ?? []).Select(number => (FieldType)number).ToList()))
        {
            statusService.RefreshArea(Area.Content);
        }
        return Ok(statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The tracks' context menu for the selected rows.
    /// </summary>
    public IActionResult ContextNav(TrackSelectionForm form)
    {
        // All keeps every track of the view; otherwise the posted IDs and indexes make the
        // selection.
        TrackSelection selection = form.All
            ? libraryService.KeepAllTracksInView()
            : libraryService.KeepSelection(libraryService.SelectedTrackIDs(null, form.Ids), libraryService.SelectedIndexes(null, form.Indexes));
        return PartialView("TracksContextNav", new TracksContextNavViewModel
        {
            Selection = selection,
            ViewIndex = form.ViewIndex,
            CopyToLibraryFolders = libraryService.CurrentViewSource is ComputerViewSource { IsAudioCd: false } ? CopyToLibraryFolders() : [],
        });
    }

    /// <summary>
    /// Plays the shown table from a row on.
    /// </summary>
    [HttpPost]
    public IActionResult Play(Guid? id, int? index)
    {
        // The queue is filled from the shown table before the player starts its current track.
        libraryService.CopyCurrentViewSourceToPlayQueue(id, index);
        playerService.PlayCurrentQueueTrack();
        return Ok(statusService.GetStatusViewModel());
    }

    private IActionResult ShowTracks(ViewSource view, int skip)
    {
        Show(view);
        return PartialView("Tracks", TrackTable(view, skip));
    }

    private ContentViewModel TrackTable(ViewSource view, int skip)
    {
        // total counts every track after filtering, not only this page's, and is kept on the
        // status.
        List<Track> tracks = libraryService.GetFilteredAndSortedTracks(view, skip, PageSize, out int total);
        statusService.LastViewTrackCount = total;
        return new ContentViewModel { Tracks = tracks, Skipped = skip, Total = total };
    }

    private ContentViewModel AlbumTable()
    {
        List<Track> tracks = libraryService.GetOpenAlbumTracks();
        // The open album is shown whole: Skipped is 0 and Total is the count of its tracks.
        return new ContentViewModel { Tracks = tracks, Skipped = 0, Total = tracks.Count };
    }

    /// <summary>
    /// Makes the view the current one and keeps it for the next start.
    /// </summary>
    private void Show(ViewSource view)
    {
        // The view is made current before it is remembered, and the Sources area is refreshed
        // afterwards.
        libraryService.CurrentViewSource = view;
        libraryService.RememberCurrentView();
        statusService.RefreshArea(Area.Sources);
    }

    /// <summary>
    /// The cards shown, and the cards of the whole library by the card's key.
    /// </summary>
    private void CountCards(int total, Func<IEnumerable<Track>, IEnumerable<string>> keys)
    {
        // LastViewCardCount is the filtered total, while LastLibraryCardCount counts the distinct
        // keys over all library tracks.
        statusService.LastViewCardCount = total;
        statusService.LastLibraryCardCount = keys(libraryService.GetLibraryTracks()).Distinct().Count();
    }

    /// <summary>
    /// The popup's model, with the column's options and the values that don't parse flagged.
    /// </summary>
    private ContentColumnFilterViewModel FilterViewModel(ViewSource view, ContentColumnFilter filter)
    {
        // The options come from the queue's or the computer view's own tracks, the library tracks
        // whose IDs the playlist lists, or else the whole library.
        IEnumerable<Track> tracks = view switch
        {
            PlayQueue queue => queue.Tracks,
            ComputerViewSource computer => computer.Tracks,
            PlayList playList => libraryService.GetLibraryTracks().Where(track => playList.TrackIDs.Contains(track.ID)),
            _ => libraryService.GetLibraryTracks(),
        };
        ContentColumnFilterViewModel model = FilterEditor(filter, tracks, multiLanguageService);
        // Replaces the IsActive that FilterEditor copied from the filter with the view's state as
        // the library service sees it.
        model.IsActive = libraryService.IsColumnFilterActive(view, filter.FieldType);
        return model;
    }

    /// <summary>
    /// A column filter's editor: its values as typed, those that don't parse flagged, and for a
    /// pick column the values the tracks have.
    /// </summary>
    public static ContentColumnFilterViewModel FilterEditor(ContentColumnFilter filter, IEnumerable<Track> tracks, IMultiLanguageService language)
    {
        ContentFilterKind kind = ContentColumnFilter.KindOf(filter.FieldType);
        // Text and MultiSelect values are never flagged, and neither is an empty value. Any other
        // value is flagged when ContentColumnFilter.Parse returns null for it.
        bool Invalid(string value) => kind is not (ContentFilterKind.Text or ContentFilterKind.MultiSelect) && value.Length > 0 && ContentColumnFilter.Parse(kind, value) == null;
        var model = new ContentColumnFilterViewModel
        {
            FieldType = filter.FieldType,
            Kind = kind,
            Text = filter.Text,
            Exact = filter.Exact,
            From = filter.From,
            To = filter.To,
            ExactInvalid = Invalid(filter.Exact),
            FromInvalid = Invalid(filter.From),
            ToInvalid = Invalid(filter.To),
            IsActive = filter.IsActive,
        };
        if (model.ExactInvalid || model.FromInvalid || model.ToInvalid)
            model.ErrorKey = "content/filter/invalid" + kind;
        if (kind == ContentFilterKind.MultiSelect)
        {
            // Tracks without a value add "" for Unknown. Selected values are added too, so a
            // choice no longer on any track stays listed. Values are merged and ordered ignoring
            // case in the current culture, and a Rating value is parsed into its stars.
            model.Options = tracks.ToList()
                .SelectMany(track => ContentColumnFilter.TextsOf(track, filter.FieldType).DefaultIfEmpty("")).Concat(filter.Selected)
                .Distinct(StringComparer.CurrentCultureIgnoreCase).Order(StringComparer.CurrentCultureIgnoreCase)
                .Select(value => new ContentFilterOptionViewModel
                {
                    Value = value,
                    Label = value.Length == 0 ? language.GetValue("content/unknown") : value,
                    Rating = filter.FieldType == FieldType.Rating && int.TryParse(value, out int stars) ? stars : null,
                    Checked = filter.Selected.Contains(value, StringComparer.CurrentCultureIgnoreCase),
                }).ToList();
        }
        return model;
    }

    #region Cards

    /// <summary>
    /// AverageRating uses Math.Round's default rounding to even: 3.5 gives 4, 2.5 gives 2. Href
    /// leads to Artist, TracksHref to Tracks with byArtist.
    /// </summary>
    public static CardViewModel ArtistCardView(ArtistCard card, IMultiLanguageService language) => new()
    {
        Name = card.Unknown ? language.GetValue("content/unknownArtist") : card.Name,
        Unknown = card.Unknown,
        Href = "/sources/artist?" + Query(("name", card.Name), ("unknown", card.Unknown)),
        TracksHref = "/sources/tracks?" + Query(("byArtist", true), ("artist", card.Name), ("unknownArtist", card.Unknown)),
        Meta = language.GetValue("content/card/artistMeta", card.AlbumCount.ToString(), card.TrackCount.ToString()),
        TrackCount = card.TrackCount,
        CoverTrackIds = card.CoverTrackIds.Select(id => (Guid?)id).ToList(),
        AverageRating = (byte)Math.Round(card.AverageRating),
        AverageRatingValue = card.AverageRating,
    };

    public static CardViewModel AlbumCardView(AlbumCard card, bool showArtist, IMultiLanguageService language) => new()
    {
        Prefix = showArtist ? (card.UnknownArtist ? language.GetValue("content/unknownArtist") : card.Artist) : null,
        Name = card.Unknown ? language.GetValue("content/unknownAlbum") : card.Name,
        Unknown = card.Unknown,
        Href = "/sources/album?" + Query(("artist", card.Artist), ("unknownArtist", card.UnknownArtist), ("album", card.Name), ("unknownAlbum", card.Unknown)),
        TracksHref = "/sources/tracks?" + Query(("byArtist", true), ("artist", card.Artist), ("unknownArtist", card.UnknownArtist),
            ("byAlbum", true), ("album", card.Name), ("unknownAlbum", card.Unknown)),
        Meta = language.GetValue(card.Year > 0 ? "content/card/albumMetaYear" : "content/card/albumMeta", card.TrackCount.ToString(), card.Year.ToString()),
        TrackCount = card.TrackCount,
        CoverTrackIds = card.CoverTrackIds.Select(id => (Guid?)id).ToList(),
        AverageRating = (byte)Math.Round(card.AverageRating),
        AverageRatingValue = card.AverageRating,
    };

    public static CardViewModel GenreCardView(GenreCard card, IMultiLanguageService language) => new()
    {
        Name = card.Unknown ? language.GetValue("content/unknownGenre") : card.Name,
        Unknown = card.Unknown,
        Href = "/sources/genre?" + Query(("name", card.Name), ("unknown", card.Unknown)),
        TracksHref = "/sources/tracks?" + Query(("byGenre", true), ("genre", card.Name), ("unknownGenre", card.Unknown)),
        Meta = language.GetValue("content/card/genreMeta", card.ArtistCount.ToString(), card.TrackCount.ToString()),
        TrackCount = card.TrackCount,
        CoverTrackIds = card.CoverTrackIds.Select(id => (Guid?)id).ToList(),
        AverageRating = (byte)Math.Round(card.AverageRating),
        AverageRatingValue = card.AverageRating,
    };

    /// <summary>
    /// Booleans become lowercase words, null becomes empty, and every value is escaped.
    /// ("name","AC/DC") and ("unknown",false) give "name=AC%2FDC&amp;unknown=false".
    /// </summary>
    private static string Query(params (string Name, object Value)[] parts) =>
        string.Join("&", parts.Select(part => part.Name + "=" + Uri.EscapeDataString(part.Value is bool flag ? (flag ? "true" : "false") : part.Value?.ToString() ?? "")));

    #endregion
}
