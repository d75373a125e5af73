/*
 * Turns the library, queue, playlists and folders into the content views' tables and cards. A
 * track list takes one path: BaseTracks picks the view's own tracks, GetFilteredAndSortedTracks
 * applies the search and the column filters, then GetSortedTracks orders them. The artist, album
 * and genre cards group those filtered tracks and are ordered by SortCards. Each view type keeps
 * one ContentViewFilter and its columns in the user settings, under the type's name; every change
 * saves the settings and refreshes the content area. Kept selections live in memory under a number
 * and are shared under a lock on their dictionary.
 */
using LorsaLio.LocalSound.Features.Status;

namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// The content views: the tracks a view shows after its search, filters and sort, the artist,
/// album and genre cards, the track focus, the columns and the kept selections.
/// </summary>
public partial class LibraryService
{
    /// <summary>
    /// Kept selections by number; read and written under a lock on this dictionary, which also
    /// guards _lastSelection.
    /// </summary>
    private readonly Dictionary<int, TrackSelection> _selections = [];
    /// <summary>
    /// The number given to the last kept selection; it is raised before use, so the first selection
    /// gets 1.
    /// </summary>
    private int _lastSelection;

    public ArtistsViewSource ArtistsViewSource { get; } = new();
    public AlbumsViewSource AlbumsViewSource { get; } = new();
    public GenresViewSource GenresViewSource { get; } = new();
    /// <summary>
    /// Read by BaseTracks for library-type views while it is active. OpenTrackFocus and
    /// ClearTrackFocus() replace it with a new object; ClearTrackFocus(field) changes it in place.
    /// </summary>
    public LibraryTrackFocus TrackFocus { get; private set; } = new();

    /// <summary>
    /// The columns a view type can show, in the tables' order.
    /// </summary>
    public static IReadOnlyList<FieldType> ViewColumns(ViewSourceType type) =>
        Enum.GetValues<FieldType>().Where(field => field != FieldType.PlayListPosition || type == ViewSourceType.PlayList).ToList();

    /// <summary>
    /// The user's columns of a view type, or its default ones.
    /// </summary>
    public static IReadOnlyList<FieldType> ContentColumns(UserSettings.UserSettings settings, ViewSourceType type) =>
        settings.ContentViewColumns.TryGetValue(type.ToString(), out List<FieldType>? columns) && columns.Count > 0
            ? columns
            : type == ViewSourceType.PlayList
                ? [FieldType.PlayListPosition, FieldType.Title, FieldType.Artist, FieldType.Album, FieldType.Length, FieldType.Rating]
                : [FieldType.Title, FieldType.Artist, FieldType.Album, FieldType.Genre, FieldType.Year, FieldType.Length, FieldType.Rating];

    /// <summary>
    /// Builds the whole filtered and sorted list on every call, then cuts one page from it. For
    /// example, with 250 tracks, skip 200 and take 100 return 50 tracks and total is 250.
    /// </summary>
    public List<Track> GetFilteredAndSortedTracks(ViewSource viewSource, int skip, int take, out int total)
    {
        List<Track> tracks = GetFilteredAndSortedTracks(viewSource);
        total = tracks.Count;
        return tracks.Skip(skip).Take(take).ToList();
    }

    public List<Track> GetFilteredAndSortedTracks(ViewSource viewSource)
    {
        ContentViewFilter filter = GetContentViewFilter(viewSource.Type);
        List<Track> tracks = BaseTracks(viewSource);
        // The 1-based position of each track ID in the unfiltered list, which the column filters
        // use. A repeated ID keeps its first position: IDs A, B, A give A = 1 and B = 2.
        var positions = tracks.Select((track, index) => (track, index)).GroupBy(entry => entry.track.ID).ToDictionary(group => group.Key, group => group.First().index + 1);
        // A blank or all-space search lets every track through.
        string search = filter.Search.Trim();
        // The search and all column filters must match. Positions come from the base list, so a
        // track keeps its original position even after rows above it are filtered out.
        tracks = tracks.Where(track => (search.Length == 0 || MatchesSearch(track, search))
            && filter.ColumnFilters.All(column => column.Matches(track, positions[track.ID]))).ToList();
        // A playlist keeps a sort of its own, else its order.
        (FieldType field, SortDirection direction) = viewSource is PlayList playList
            ? TryGetPlayListViewSort(playList, out FieldType listField, out SortDirection listDirection) ? (listField, listDirection) : (0, SortDirection.Ascending)
            : (filter.SortField, filter.SortDirection);
        // A field of 0 means no sort, and the base order stays as it is. A playlist without a sort
        // of its own always gets 0, whatever sort field its view type's filter holds.
        return field == 0 ? tracks : GetSortedTracks(tracks, field, direction);
    }

    public List<Track> GetSortedTracks(List<Track> fromTrackList, FieldType sortFieldType, SortDirection sortDirection)
    {
        // Positions within the given list, built by the same rule as in
        // GetFilteredAndSortedTracks.
        var positions = fromTrackList.Select((track, index) => (track, index)).GroupBy(entry => entry.track.ID).ToDictionary(group => group.Key, group => group.First().index + 1);
        // Text and multi-select fields sort by their texts, joined with ", ", case-insensitively
        // in the current culture. Rating is left out of this branch so that it always sorts by
        // number. Every other field sorts by SortValue.
        IOrderedEnumerable<Track> sorted = ContentColumnFilter.KindOf(sortFieldType) is ContentFilterKind.Text or ContentFilterKind.MultiSelect && sortFieldType != FieldType.Rating
            ? fromTrackList.OrderBy(track => string.Join(", ", ContentColumnFilter.TextsOf(track, sortFieldType)), StringComparer.CurrentCultureIgnoreCase)
            : fromTrackList.OrderBy(track => SortValue(track, sortFieldType, positions[track.ID]));
        // An album keeps its discs and track numbers in order under any sort by album.
        sorted = sorted.ThenBy(track => track.Album, StringComparer.CurrentCultureIgnoreCase).ThenBy(track => track.DiscNumber).ThenBy(track => track.NbrOnAlbum);
        // The tracks are sorted ascending first; the direction is applied afterwards.
        List<Track> result = sorted.ToList();
        // A descending sort reverses the whole ascending list, including the album, disc and
        // track-number tie-breaks. Tracks 1, 2 and 3 of an album with equal sort keys therefore
        // come out as 3, 2, 1.
        if (sortDirection == SortDirection.Descending)
        {
            result.Reverse();
        }
        return result;
    }

    /// <summary>
    /// Dates compare by ticks and length by seconds; every other field takes the number
    /// ContentColumnFilter gives for it at the track's position.
    /// </summary>
    private static double SortValue(Track track, FieldType field, int position) => field switch
    {
        FieldType.AddedToLibraryDateTime => track.AddedToLibraryDateTime.Ticks,
        FieldType.FileCreationDateTime => track.FileCreationDateTime.Ticks,
        FieldType.FileModificationDateTime => track.FileModificationDateTime.Ticks,
        FieldType.Length => track.LengthSeconds,
        _ => ContentColumnFilter.NumberOf(track, field, position),
    };

    /// <summary>
    /// Matches when any one of these fields contains the whole search text as a substring, ignoring
    /// case. The text is not split into words, so "love song" matches only where those characters
    /// stand together.
    /// </summary>
    private static bool MatchesSearch(Track track, string search) =>
        new[] { track.Title, track.Album, track.FileName }.Concat(track.Performers).Concat(track.AlbumArtists).Concat(track.Genres).Concat(track.Composers)
            .Any(value => value.Contains(search, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>
    /// The tracks of a view before its search and filters: the library's (in focus), the queue's,
    /// a playlist's or a folder's.
    /// </summary>
    private List<Track> BaseTracks(ViewSource viewSource)
    {
        // The library is copied under its lock before the view is known, so a library-based view
        // can't see its list change while it is being filtered.
        List<Track> library = GetLibraryTracks();
        switch (viewSource)
        {
            // The queue's tracks in queue order, with repeats kept.
            case PlayQueue queue:
                return queue.Tracks.ToList();
            case PlayList playList:
                var byId = library.ToDictionary(track => track.ID);
                // The playlist's order is kept. IDs the library no longer holds are left out, and
                // an ID listed twice yields its track twice.
                return playList.TrackIDs.Where(byId.ContainsKey).Select(id => byId[id]).ToList();
            case ComputerViewSource computer:
                return computer.Tracks.ToList();
            // The focus limits library-type views only while it is active. Each By flag adds one
            // test, and an Unknown flag matches blank values instead of the focused name.
            case ViewSource { Type: ViewSourceType.Library } when TrackFocus.IsActive:
                LibraryTrackFocus focus = TrackFocus;
                return library.Where(track => (!focus.ByArtist || SameName(ArtistOf(track), focus.Artist, focus.UnknownArtist))
                    && (!focus.ByGenre || GenresOf(track).Any(genre => SameName(genre, focus.Genre, focus.UnknownGenre)))
                    && (!focus.ByAlbum || SameName(track.Album, focus.Album, focus.UnknownAlbum))).ToList();
            // Any other view shows the whole library.
            default:
                return library;
        }
    }

    #region Cards

    /// <summary>
    /// The artist a track is filed under: its first album artist, else its first performer; "" is
    /// the Unknown artist.
    /// </summary>
    public static string ArtistOf(Track track) =>
        track.AlbumArtists.FirstOrDefault(name => !string.IsNullOrWhiteSpace(name))
        ?? track.Performers.FirstOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? "";

    /// <summary>
    /// Blank genres are dropped. A track without any genre yields one "", which files it under the
    /// Unknown genre card and lets it match an unknown-genre focus.
    /// </summary>
    private static IEnumerable<string> GenresOf(Track track) =>
        track.Genres.Where(genre => !string.IsNullOrWhiteSpace(genre)).DefaultIfEmpty("");

    /// <summary>
    /// With unknown set, only a blank value matches and the name is ignored. Otherwise the test is
    /// case-insensitive equality in the current culture.
    /// </summary>
    private static bool SameName(string value, string? name, bool unknown) =>
        unknown ? string.IsNullOrWhiteSpace(value) : string.Equals(value, name, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Groups the view's filtered tracks by ArtistOf, ignoring case. A card's name is taken from
    /// the group's first track in the view's order, and the empty key is the Unknown card. Albums
    /// are counted by distinct album name, ignoring case. Artists have no year, so the year sort
    /// sees 0 for all of them.
    /// </summary>
    public List<ArtistCard> GetArtistCards(ViewSource viewSource, int skip, int take, out int total, string? genre = null, bool unknownGenre = false)
    {
        IEnumerable<Track> tracks = GetFilteredAndSortedTracks(viewSource);
        // With no genre name and no unknownGenre, no genre limit is applied.
        if (genre != null || unknownGenre)
        {
            tracks = tracks.Where(track => GenresOf(track).Any(trackGenre => SameName(trackGenre, genre, unknownGenre)));
        }
        List<ArtistCard> cards = SortCards(tracks.GroupBy(ArtistOf, StringComparer.CurrentCultureIgnoreCase).Select(group => new ArtistCard
        {
            Name = group.First() is var first ? ArtistOf(first) : "",
            Unknown = group.Key.Length == 0,
            TrackCount = group.Count(),
            AlbumCount = group.Select(track => track.Album).Distinct(StringComparer.CurrentCultureIgnoreCase).Count(),
            CoverTrackIds = CoverTracks(group),
            AverageRating = group.Average(track => track.Rating),
            Added = group.Max(track => track.AddedToLibraryDateTime),
        }), viewSource.Type, card => card.Name, card => card.Unknown, card => card.Added, card => card.AverageRating, _ => 0).ToList();
        // Total counts all cards before the page is cut.
        total = cards.Count;
        return cards.Skip(skip).Take(take).ToList();
    }

    /// <summary>
    /// Builds every card of the view and picks one. unknownArtist selects the Unknown card;
    /// otherwise the card is matched by name, ignoring case.
    /// </summary>
    public ArtistCard? GetArtistCard(ViewSource viewSource, string name, bool unknownArtist) =>
        GetArtistCards(viewSource, 0, int.MaxValue, out _).FirstOrDefault(card => unknownArtist ? card.Unknown : !card.Unknown && SameName(card.Name, name, false));

    public List<AlbumCard> GetAlbumCards(ViewSource viewSource, int skip, int take, out int total) =>
        GetAlbumCards(viewSource, null, false, skip, take, out total);

    public List<AlbumCard> GetAlbumCards(ViewSource viewSource, string? artist, bool unknownArtist, int skip, int take, out int total)
    {
        IEnumerable<Track> tracks = GetFilteredAndSortedTracks(viewSource);
        if (artist != null || unknownArtist)
        {
            // Only tracks filed under the given artist, or under the Unknown artist, are kept.
            tracks = tracks.Where(track => SameName(ArtistOf(track), artist, unknownArtist));
        }
        List<AlbumCard> cards = SortCards(AlbumCardsOf(tracks), viewSource.Type, card => card.Name, card => card.Unknown, card => card.Added, card => card.AverageRating, card => card.Year).ToList();
        total = cards.Count;
        return cards.Skip(skip).Take(take).ToList();
    }

    /// <summary>
    /// One card for each pair of artist and trimmed album name, both lowercased. The same album
    /// name under two artists therefore gives two cards. Name and artist come from the group's
    /// first track, and Year is the latest year in the group.
    /// </summary>
    private static IEnumerable<AlbumCard> AlbumCardsOf(IEnumerable<Track> tracks) =>
        tracks.GroupBy(track => (ArtistOf(track).ToLowerInvariant(), track.Album.Trim().ToLowerInvariant())).Select(group => new AlbumCard
        {
            Name = group.First().Album.Trim(),
            Unknown = group.Key.Item2.Length == 0,
            Artist = ArtistOf(group.First()),
            UnknownArtist = group.Key.Item1.Length == 0,
            Year = group.Max(track => track.Year),
            TrackCount = group.Count(),
            CoverTrackIds = CoverTracks(group),
            AverageRating = group.Average(track => track.Rating),
            Added = group.Max(track => track.AddedToLibraryDateTime),
        });

    /// <summary>
    /// The album, of the artist or of any artist; remembered as the open album page.
    /// </summary>
    public AlbumCard? GetAlbumCard(string? artist, bool unknownArtist, string? album, bool unknownAlbum, bool anyArtist = false)
    {
        // AlbumTracks is lazy: it is enumerated again below and reads the library afresh each
        // time.
        IEnumerable<Track> tracks = AlbumTracks(artist, unknownArtist, album, unknownAlbum, anyArtist);
        AlbumCard? card = AlbumCardsOf(tracks).FirstOrDefault();
        // With anyArtist the tracks may form several cards, one per artist; only the first is
        // kept. Its artist is cleared, and its track count and covers are widened to every
        // matching track. For example, an album with 3 tracks by one artist and 2 by another gives
        // one card of 5 tracks.
        if (card != null && anyArtist)
        {
            card.Artist = "";
            card.UnknownArtist = false;
            card.TrackCount = tracks.Count();
            card.CoverTrackIds = CoverTracks(tracks);
        }
        return card;
    }

    /// <summary>
    /// The open album is stored on AlbumsViewSource. Its tracks come from the whole library, so the
    /// view's search and filters don't apply; they are sorted by number on the album.
    /// </summary>
    public List<Track> GetOpenAlbumTracks()
    {
        AlbumsViewSource open = AlbumsViewSource;
        return GetSortedTracks(AlbumTracks(open.OpenArtist, open.OpenUnknownArtist, open.OpenAlbum, open.OpenUnknownAlbum, open.OpenAnyArtist).ToList(),
            FieldType.NbrOnAlbum, SortDirection.Ascending);
    }

    /// <summary>
    /// The album name is compared trimmed on both sides. anyArtist skips the artist test
    /// altogether.
    /// </summary>
    private IEnumerable<Track> AlbumTracks(string? artist, bool unknownArtist, string? album, bool unknownAlbum, bool anyArtist) =>
        GetLibraryTracks().Where(track => (anyArtist || SameName(ArtistOf(track), artist, unknownArtist)) && SameName(track.Album.Trim(), album?.Trim(), unknownAlbum));

    public List<GenreCard> GetGenreCards(ViewSource viewSource, int skip, int take, out int total)
    {
        List<Track> tracks = GetFilteredAndSortedTracks(viewSource);
        // A track with two genres counts in both genre cards. The artist count is the number of
        // distinct ArtistOf names, ignoring case.
        List<GenreCard> cards = SortCards(tracks.SelectMany(track => GenresOf(track).Select(genre => (genre, track)))
            .GroupBy(entry => entry.genre, StringComparer.CurrentCultureIgnoreCase).Select(group => new GenreCard
            {
                Name = group.First().genre,
                Unknown = group.Key.Length == 0,
                TrackCount = group.Count(),
                ArtistCount = group.Select(entry => ArtistOf(entry.track)).Distinct(StringComparer.CurrentCultureIgnoreCase).Count(),
                CoverTrackIds = CoverTracks(group.Select(entry => entry.track)),
                AverageRating = group.Average(entry => entry.track.Rating),
                Added = group.Max(entry => entry.track.AddedToLibraryDateTime),
            }), viewSource.Type, card => card.Name, card => card.Unknown, card => card.Added, card => card.AverageRating, _ => 0).ToList();
        total = cards.Count;
        return cards.Skip(skip).Take(take).ToList();
    }

    /// <summary>
    /// Works like GetArtistCard, over genre cards.
    /// </summary>
    public GenreCard? GetGenreCard(ViewSource viewSource, string name, bool unknownGenre) =>
        GetGenreCards(viewSource, 0, int.MaxValue, out _).FirstOrDefault(card => unknownGenre ? card.Unknown : !card.Unknown && SameName(card.Name, name, false));

    /// <summary>
    /// Up to four tracks of distinct albums, for a card's cover art.
    /// </summary>
    private static List<Guid> CoverTracks(IEnumerable<Track> tracks) =>
        tracks.Where(track => track.HasEmbeddedPictures || track.CoverImageFileName.Length > 0)
            .DistinctBy(track => track.Album.ToLowerInvariant()).Take(4).Select(track => track.ID).ToList();

    /// <summary>
    /// Cards by the view's sort: name (Unknown last), newest added, rating or year; by name when
    /// nothing is chosen.
    /// </summary>
    private IEnumerable<T> SortCards<T>(IEnumerable<T> cards, ViewSourceType type, Func<T, string> name, Func<T, bool> unknown,
        Func<T, DateTime> added, Func<T, double> rating, Func<T, int> year)
    {
        // Cards follow the sort field and direction kept in their view type's filter.
        ContentViewFilter filter = GetContentViewFilter(type);
        bool descending = filter.SortDirection == SortDirection.Descending;
        // For dates and rating, the ascending direction lists the newest or highest first and
        // descending the oldest or lowest. Year and name follow the direction as given. Under a
        // name sort, Unknown cards come after all named cards in either direction. Any other
        // field, including none, sorts by name.
        IOrderedEnumerable<T> sorted = filter.SortField switch
        {
            FieldType.AddedToLibraryDateTime or FieldType.FileCreationDateTime or FieldType.FileModificationDateTime
                => descending ? cards.OrderBy(added) : cards.OrderByDescending(added),
            FieldType.Rating => descending ? cards.OrderBy(rating) : cards.OrderByDescending(rating),
            FieldType.Year => descending ? cards.OrderByDescending(year) : cards.OrderBy(year),
            _ => descending ? cards.OrderBy(unknown).ThenByDescending(name, StringComparer.CurrentCultureIgnoreCase)
                : cards.OrderBy(unknown).ThenBy(name, StringComparer.CurrentCultureIgnoreCase),
        };
        // Cards still tied are ordered by name, ascending.
        return sorted.ThenBy(name, StringComparer.CurrentCultureIgnoreCase);
    }

    #endregion

    #region Focus and current view

    /// <summary>
    /// Keeps the view the content shows for the next start.
    /// </summary>
    public void RememberCurrentView()
    {
        // With no current view, the library view is kept. The view is stored as type and ID, next
        // to the library view itself.
        ViewSource view = CurrentViewSource ?? LibraryViewSource;
        UserSettings.UserSettings settings = _userSettingsService.UserSettings;
        settings.CurrentView = new UserSettings.CurrentView { Type = view.Type, ID = view.ID };
        settings.LibraryViewSource = LibraryViewSource;
        _userSettingsService.Save();
    }

    /// <summary>
    /// Switches the content to the library view under a new focus and keeps that view in the
    /// settings. The focus object itself is not written to the settings here.
    /// </summary>
    public void OpenTrackFocus(bool byArtist, string? artist, bool unknownArtist, bool byGenre, string? genre, bool unknownGenre,
        bool byAlbum = false, string? album = null, bool unknownAlbum = false)
    {
        TrackFocus = new LibraryTrackFocus
        {
            ByArtist = byArtist, Artist = artist, UnknownArtist = unknownArtist,
            ByGenre = byGenre, Genre = genre, UnknownGenre = unknownGenre,
            ByAlbum = byAlbum, Album = album, UnknownAlbum = unknownAlbum,
        };
        CurrentViewSource = LibraryViewSource;
        RememberCurrentView();
    }

    public void ClearTrackFocus()
    {
        // A fresh focus holds no criteria.
        TrackFocus = new LibraryTrackFocus();
    }

    /// <summary>
    /// Turns off one criterion in place and keeps its name values. Fields other than artist, genre
    /// and album change nothing, and nothing is saved or refreshed here.
    /// </summary>
    public void ClearTrackFocus(FieldType field)
    {
        LibraryTrackFocus focus = TrackFocus;
        switch (field)
        {
            case FieldType.Artist:
                focus.ByArtist = false;
                break;
            case FieldType.Genre:
                focus.ByGenre = false;
                break;
            case FieldType.Album:
                focus.ByAlbum = false;
                break;
        }
    }

    #endregion

    #region Filters and columns

    /// <summary>
    /// The filter is created on first use and stored in the settings under the type's name. Callers
    /// change the returned object, so their changes reach the file with the next settings save.
    /// </summary>
    public ContentViewFilter GetContentViewFilter(ViewSourceType type)
    {
        var filters = _userSettingsService.UserSettings.ContentViewFilters;
        lock (filters)
        {
            if (!filters.TryGetValue(type.ToString(), out ContentViewFilter? filter))
            {
                filters[type.ToString()] = filter = new ContentViewFilter();
            }
            return filter;
        }
    }

    public bool IsColumnFilterActive(ViewSource viewSource, FieldType fieldType) =>
        GetContentViewFilter(viewSource.Type).ColumnFilters.Any(filter => filter.FieldType == fieldType && filter.IsActive);

    /// <summary>
    /// Only multi-select fields have a displayed filter; for any other field this returns null.
    /// </summary>
    public ContentColumnFilter? GetDisplayedColumnFilter(ViewSource viewSource, FieldType fieldType) =>
        ContentColumnFilter.KindOf(fieldType) == ContentFilterKind.MultiSelect
            ? GetContentViewFilter(viewSource.Type).ColumnFilters.FirstOrDefault(filter => filter.FieldType == fieldType && filter.IsActive)
            : null;

    /// <summary>
    /// A field holds at most one filter: the old one is always removed, and the new one is added
    /// only if active. Passing an inactive filter therefore clears that column.
    /// </summary>
    public void SetContentColumnFilter(ViewSourceType type, FieldType fieldType, ContentColumnFilter filter)
    {
        ContentViewFilter viewFilter = GetContentViewFilter(type);
        viewFilter.ColumnFilters.RemoveAll(column => column.FieldType == fieldType);
        if (filter.IsActive)
        {
            filter.FieldType = fieldType;
            viewFilter.ColumnFilters.Add(filter);
        }
        SyncContentFilterPage(type);
    }

    public void SetContentSearch(ViewSourceType type, string search)
    {
        // A null search is stored as "", which matches every track.
        GetContentViewFilter(type).Search = search ?? "";
        SyncContentFilterPage(type);
    }

    /// <summary>
    /// Keeps a view type's changed filter and shows it: the table starts again from its top.
    /// </summary>
    public void SyncContentFilterPage(ViewSourceType type)
    {
        // Saves the settings, then refreshes the content area so the table is drawn again from its
        // start.
        _userSettingsService.Save();
        _statusService.RefreshArea(Area.Content);
    }

    /// <summary>
    /// Keeps only the columns the type can show, with duplicates dropped in favour of the first.
    /// For example, a library view given Title, PlayListPosition, Title keeps only Title. Nothing
    /// is saved when no column is left or the list equals the current one, the user's or the
    /// default; the false result tells the caller this.
    /// </summary>
    public bool SetContentColumns(ViewSourceType type, IList<FieldType> columns)
    {
        IReadOnlyList<FieldType> available = ViewColumns(type);
        List<FieldType> kept = columns.Where(available.Contains).Distinct().ToList();
        if (kept.Count == 0 || kept.SequenceEqual(ContentColumns(_userSettingsService.UserSettings, type)))
        {
            return false;
        }
        _userSettingsService.UserSettings.ContentViewColumns[type.ToString()] = kept;
        _userSettingsService.Save();
        return true;
    }

    /// <summary>
    /// The union of the current columns and the selected ones, in ViewColumns order, so the order
    /// of the selection is not kept.
    /// </summary>
    public bool MergeContentColumns(ViewSourceType type, IList<FieldType> selected)
    {
        IReadOnlyList<FieldType> available = ViewColumns(type);
        return SetContentColumns(type, available.Where(field => ContentColumns(_userSettingsService.UserSettings, type).Contains(field) || selected.Contains(field)).ToList());
    }

    #endregion

    #region Selection

    public TrackSelection KeepSelection(IReadOnlyList<Guid> trackIDs, IReadOnlyList<int> indexes)
    {
        lock (_selections)
        {
            // Copies both lists, so later changes to the caller's lists don't reach the kept
            // selection.
            var selection = new TrackSelection { Number = ++_lastSelection, TrackIDs = trackIDs.ToList(), Indexes = indexes.ToList() };
            _selections[selection.Number] = selection;
            return selection;
        }
    }

    public TrackSelection KeepAllTracksInView()
    {
        // Without a current view this still keeps and numbers an empty selection. Indexes run from
        // 0 to count - 1 over the full table, not one page of it.
        List<Track> tracks = CurrentViewSource == null ? [] : ShownTracks(CurrentViewSource);
        return KeepSelection(tracks.Select(track => track.ID).ToList(), Enumerable.Range(0, tracks.Count).ToList());
    }

    /// <summary>
    /// The tracks of a view's table, every page of it: the albums' view shows the open album's page.
    /// </summary>
    private List<Track> ShownTracks(ViewSource source) => source is AlbumsViewSource ? GetOpenAlbumTracks() : GetFilteredAndSortedTracks(source);

    public TrackSelection GetSelection(int number)
    {
        lock (_selections)
        {
            // An unknown number gives TrackSelection.Empty instead of null.
            return _selections.TryGetValue(number, out TrackSelection? selection) ? selection : TrackSelection.Empty;
        }
    }

    /// <summary>
    /// A kept selection's ids, else the posted ones: 32 hex digits each, one after another.
    /// </summary>
    public IReadOnlyList<Guid> SelectedTrackIDs(int? selection, string? ids)
    {
        // A kept selection takes precedence over posted IDs.
        if (selection is { } number)
        {
            return GetSelection(number).TrackIDs;
        }
        ids ??= "";
        // The text is split into 32-character chunks, and any trailing partial chunk is ignored; a
        // chunk that does not parse as a GUID is dropped. For example, 70 characters give two
        // chunks, and the last 6 characters are ignored.
        return Enumerable.Range(0, ids.Length / 32).Select(index => ids.Substring(index * 32, 32))
            .Select(hex => Guid.TryParseExact(hex, "N", out Guid id) ? id : Guid.Empty).Where(id => id != Guid.Empty).ToList();
    }

    /// <summary>
    /// Uses the kept selection's indexes when a number is given, else the posted text parsed by
    /// TrackSelection.
    /// </summary>
    public List<int> SelectedIndexes(int? selection, string? indexes) =>
        selection is { } number ? GetSelection(number).Indexes.ToList() : TrackSelection.ParseIndexes(indexes);

    #endregion
}
