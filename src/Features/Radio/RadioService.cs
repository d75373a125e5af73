/*
 * Serves the radio page from session state: the directory hits with their search text, paging flag
 * and error key, plus per-table filters and sorts. All of this state, and the listener's list in
 * the user settings, is read and changed under one lock. Calls to the directory are made outside
 * the lock. Search and More start Fetch, which re-checks under the lock that its answer still fits
 * before merging it. The listener's list is read through MyStations and written through Editable,
 * which copies the shipped stations into the settings on the first change. Play starts the player
 * at once and finds the stream on a background task.
 */
using System.Globalization;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.ViewModels;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// The Internet radio page: the listener's stations (the shipped ones of stations.json beside this
/// file until the listener changes the list, then their own list in the user settings) and the
/// directory's search results, each table with its filters and sort, kept for the session.
/// </summary>
public class RadioService : IRadioService
{
    public const string Mine = "mine";
    public const string Directory = "directory";
    public const int DirectoryPageSize = 20;

    public static readonly string StationsFile = Path.Combine(AppContext.BaseDirectory, "Features", "Radio", "stations.json");

    private readonly IUserSettingsService _userSettingsService;
    private readonly IRadioBrowserClient _radioBrowserClient;
    private readonly IPlayerService _playerService;
    private readonly ILibraryService _libraryService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly ILogger<RadioService> _logger;
    /// <summary>
    /// Guards every mutable field below and the settings list. It is never held during a directory
    /// or playlist request.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Loaded once in the constructor. MyStations uses it to swap each saved shipped entry for its
    /// current copy.
    /// </summary>
    private readonly List<RadioStation> _shipped;
    /// <summary>
    /// By table and column, "mine-Name".
    /// </summary>
    private readonly Dictionary<string, ColumnFilter> _filters = [];
    /// <summary>
    /// Keyed by table name, so each table has at most one sorted column. A table without a key
    /// keeps its own order, and for "mine" that is the listener's manual order.
    /// </summary>
    private readonly Dictionary<string, (string Column, bool Descending)> _sorts = [];
    /// <summary>
    /// Grows page by page. Its count is the offset More asks for next, so it must only hold hits of
    /// the current search.
    /// </summary>
    private List<RadioDirectoryHit> _hits = [];
    private string _search = "";
    /// <summary>
    /// A localisation key such as "radio/search/none", or empty when the last search gave no
    /// message.
    /// </summary>
    private string _searchErrorKey = "";
    /// <summary>
    /// True only when the last fetch returned more than DirectoryPageSize hits.
    /// </summary>
    private bool _hasMore;

    /// <summary>
    /// A text filter uses only Text, and a number filter only Exact, From and To. An empty part
    /// sets no limit. With From "64" and To "128", a bitrate of 96 passes and 192 fails. The
    /// strings are parsed with the same culture TryApplyFilter checked them with before storing.
    /// </summary>
    private record ColumnFilter(string Text, string Exact, string From, string To)
    {
        public bool Matches(int number) =>
            (Exact.Length == 0 || number == int.Parse(Exact, CultureInfo.CurrentCulture))
            && (From.Length == 0 || number >= int.Parse(From, CultureInfo.CurrentCulture))
            && (To.Length == 0 || number <= int.Parse(To, CultureInfo.CurrentCulture));
    }

    public RadioService(IUserSettingsService userSettingsService, IRadioBrowserClient radioBrowserClient, IPlayerService playerService,
        ILibraryService libraryService, IMultiLanguageService multiLanguageService, ILogger<RadioService> logger)
    {
        _userSettingsService = userSettingsService;
        _radioBrowserClient = radioBrowserClient;
        _playerService = playerService;
        _libraryService = libraryService;
        _multiLanguageService = multiLanguageService;
        _logger = logger;
        _shipped = JsonSerializer.Deserialize<List<RadioStation>>(File.ReadAllText(StationsFile), JsonSerializerOptions.Web) ?? [];
        // Whatever Source the file gives is overwritten. Every shipped entry becomes Shipped, so
        // MyStations can map saved copies back to it by Id.
        _shipped.ForEach(station => station.Source = RadioStationSource.Shipped);
    }

    public InternetRadioPageViewModel Page()
    {
        lock (_gate)
        {
            List<RadioStation> mine = MyStations();
            // Holds the uuids of the listener's stations, used to mark directory rows as saved.
            // Empty uuids are dropped, so stations added by hand never mark a hit.
            HashSet<string> saved = mine.Select(station => station.StationUuid).Where(uuid => uuid.Length > 0).ToHashSet();
            // Manual order is offered only while "mine" is unsorted, matching the refusal in Move.
            // FilterForm is called with nulls, so each form shows the stored filter.
            return new InternetRadioPageViewModel
            {
                HasLibrary = _libraryService.HasLibrary,
                Search = _search,
                SearchErrorKey = _searchErrorKey,
                HasMore = _hasMore,
                MineManualOrder = !_sorts.ContainsKey(Mine),
                Mine = Arrange(Mine, mine, station => station, _ => 0).ToList(),
                Directory = Arrange(Directory, _hits.Select(hit => new RadioDirectoryRowViewModel { Station = hit.ToStation(), Votes = hit.Votes, Saved = saved.Contains(hit.StationUuid) }),
                    row => row.Station, row => row.Votes).ToList(),
                MineFilters = RadioColumns.Mine.Select(column => FilterForm(Mine, column, null, null, null, null, null, false, false, false)).ToList(),
                DirectoryFilters = RadioColumns.Directory.Select(column => FilterForm(Directory, column, null, null, null, null, null, false, false, false)).ToList(),
            };
        }
    }

    /// <summary>
    /// A new search starts from the first page; an empty text clears the results.
    /// </summary>
    public InternetRadioPageViewModel Search(string text)
    {
        lock (_gate)
        {
            // Resets all search state under the lock before the request. A stale Fetch still
            // running then fails its check against _search and the hit count.
            _search = (text ?? "").Trim();
            _hits = [];
            _hasMore = false;
            _searchErrorKey = "";
        }
        if (_search.Length > 0)
        {
            // Always starts at offset 0. An empty text never asks the directory and leaves an
            // empty table with no error key.
            Fetch(_search, 0);
        }
        return Page();
    }

    public InternetRadioPageViewModel More()
    {
        string search;
        int offset;
        bool more;
        lock (_gate)
        {
            (search, offset, more) = (_search, _hits.Count, _hasMore);
        }
        // Asks only when the last fetch signalled more. For example, after a first page of 20 hits
        // the offset is 20.
        if (search.Length > 0 && more)
        {
            Fetch(search, offset);
        }
        return Page();
    }

    public InternetRadioPageViewModel Add(string name, string url)
    {
        name = (name ?? "").Trim();
        url = (url ?? "").Trim();
        string errorKey;
        lock (_gate)
        {
            // Checks run in order: missing name, then a URL that is not absolute http or https,
            // then a station with the same normalised address, compared case-insensitively. The
            // first failing check gives the key.
            errorKey = name.Length == 0 ? "radio/add/nameMissing"
                : !Uri.TryCreate(url, UriKind.Absolute, out Uri? address) || address.Scheme is not ("http" or "https") ? "radio/add/urlInvalid"
                : MyStations().Any(station => string.Equals(station.Url, address.AbsoluteUri, StringComparison.OrdinalIgnoreCase)) ? "radio/add/exists"
                : "";
            if (errorKey.Length == 0)
            {
                // Editable copies the shipped list into the settings on the first change. The
                // station is stored with its normalised absolute address, and it has no uuid, so
                // Play uses its address directly.
                Editable().Add(new RadioStation { Id = Guid.NewGuid(), Source = RadioStationSource.User, Name = name, Url = new Uri(url).AbsoluteUri });
                _userSettingsService.Save();
            }
        }
        // The page is built after the lock is released. The error key is set on it afterwards
        // because Page knows nothing about the add form.
        InternetRadioPageViewModel page = Page();
        page.AddErrorKey = errorKey;
        return page;
    }

    public InternetRadioPageViewModel AddFromDirectory(string stationUuid)
    {
        string errorKey = "";
        lock (_gate)
        {
            // Only hits of the current search can be added. A uuid from an earlier search gives
            // "radio/add/notFound".
            RadioDirectoryHit? hit = _hits.FirstOrDefault(hit => hit.StationUuid == stationUuid);
            if (hit == null)
            {
                errorKey = "radio/add/notFound";
            }
            else if (!MyStations().Any(station => station.StationUuid == stationUuid))
            {
                // A station already saved under this uuid is skipped silently, with no error key.
                // The copy gets its own Id and the User source, but keeps its uuid, so Play can
                // still ask the directory for its stream.
                RadioStation station = hit.ToStation();
                station.Id = Guid.NewGuid();
                station.Source = RadioStationSource.User;
                Editable().Add(station);
                _userSettingsService.Save();
            }
        }
        InternetRadioPageViewModel page = Page();
        page.AddErrorKey = errorKey;
        return page;
    }

    /// <summary>
    /// The homepage of a station held here: shipped, the listener's or in the search results.
    /// </summary>
    public bool IsKnownHomepage(string url)
    {
        // Only absolute http or https addresses can match.
        if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? address) || address.Scheme is not ("http" or "https"))
        {
            return false;
        }
        lock (_gate)
        {
            // Shipped stations count even after the listener removed them. Stored homepages that
            // do not parse are skipped. A trailing slash is ignored on both sides, and the
            // comparison ignores case.
            return _shipped.Concat(MyStations()).Select(station => station.Homepage).Concat(_hits.Select(hit => hit.Homepage))
                .Any(homepage => Uri.TryCreate(homepage, UriKind.Absolute, out Uri? known)
                    && string.Equals(known.AbsoluteUri.TrimEnd('/'), address.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        }
    }

    public InternetRadioPageViewModel Remove(Guid id)
    {
        lock (_gate)
        {
            // Checks first, so an unknown id neither copies the shipped list into the settings nor
            // saves them.
            if (MyStations().Any(station => station.Id == id))
            {
                Editable().RemoveAll(station => station.Id == id);
                _userSettingsService.Save();
            }
        }
        return Page();
    }

    /// <summary>
    /// A text column wants its text; a number column whole numbers in at least one of exact, from
    /// and to.
    /// </summary>
    public bool TryApplyFilter(string table, string column, string? text, string? exact, string? from, string? to,
        out string errorKey, out bool exactInvalid, out bool fromInvalid, out bool toInvalid)
    {
        (text, exact, from, to) = ((text ?? "").Trim(), (exact ?? "").Trim(), (from ?? "").Trim(), (to ?? "").Trim());
        // An empty value is not invalid, because it only means that part sets no limit.
        static bool Invalid(string value) => value.Length > 0 && !int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
        bool number = RadioColumns.IsNumber(column);
        exactInvalid = number && Invalid(exact);
        fromInvalid = number && Invalid(from);
        toInvalid = number && Invalid(to);
        // An unknown column, or a filter with nothing filled in, gives "radio/filter/empty" before
        // numbers are checked. For Bitrate with From "abc", fromInvalid is set and the key is
        // "content/filter/invalidNumber".
        errorKey = !Columns(table).Contains(column) || (number ? exact.Length + from.Length + to.Length == 0 : text.Length == 0) ? "radio/filter/empty"
            : exactInvalid || fromInvalid || toInvalid ? "content/filter/invalidNumber"
            : "";
        if (errorKey.Length > 0)
        {
            return false;
        }
        lock (_gate)
        {
            // Each filter is stored under "table-column". A number column drops any text given,
            // and a text column drops the number fields.
            _filters[table + "-" + column] = number ? new ColumnFilter("", exact, from, to) : new ColumnFilter(text, "", "", "");
        }
        return true;
    }

    public void ClearFilter(string table, string column)
    {
        lock (_gate)
        {
            _filters.Remove(table + "-" + column);
        }
    }

    /// <summary>
    /// The values given, else the column's filter as it stands.
    /// </summary>
    public RadioColumnFilterViewModel FilterForm(string table, string column, string? text, string? exact, string? from, string? to,
        string? errorKey, bool exactInvalid, bool fromInvalid, bool toInvalid)
    {
        // Page calls this while holding _gate. A C# lock is reentrant for the same thread, so
        // taking it again here does not block.
        lock (_gate)
        {
            ColumnFilter? stored = _filters.GetValueOrDefault(table + "-" + column);
            bool sorted = _sorts.TryGetValue(table, out var sort) && sort.Column == column;
            return new RadioColumnFilterViewModel
            {
                Table = table,
                Column = column,
                Text = text ?? stored?.Text ?? "",
                Exact = exact ?? stored?.Exact ?? "",
                From = from ?? stored?.From ?? "",
                To = to ?? stored?.To ?? "",
                IsActive = stored != null,
                ErrorKey = errorKey ?? "",
                ExactInvalid = exactInvalid,
                FromInvalid = fromInvalid,
                ToInvalid = toInvalid,
                Sorted = sorted,
                SortDescending = sorted && sort.Descending,
            };
        }
    }

    /// <summary>
    /// Hands the station to the player, then finds its stream away from the request: the
    /// directory's click answer for a directory station, the entry of a playlist address.
    /// </summary>
    public void Play(string table, string id)
    {
        RadioStation? station;
        lock (_gate)
        {
            // A directory id is a station uuid, looked up only in the current hits. A "mine" id
            // must parse as a Guid, and an id that does not parse matches nothing.
            station = table == Directory
                ? _hits.FirstOrDefault(hit => hit.StationUuid == id)?.ToStation()
                : MyStations().FirstOrDefault(station => Guid.TryParse(id, out Guid guid) && station.Id == guid);
        }
        if (station == null)
        {
            return;
        }
        // The generation from BeginRadio travels with the answer from the background task, tying
        // it to this start.
        int generation = _playerService.BeginRadio(station);
        Task.Run(() =>
        {
            // A station with a uuid asks the directory's click endpoint for its stream, and falls
            // back to the stored address when that returns null. Stations added by hand have no
            // uuid and use their address.
            string? url = station.StationUuid.Length > 0 ? _radioBrowserClient.TryClick(station.StationUuid) ?? station.Url : station.Url;
            // A playlist is recognised by the extension of the address path alone, ignoring case,
            // so a path ending in ".PLS" counts. Query strings are not part of AbsolutePath.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri? address) && Path.GetExtension(address.AbsolutePath).ToLowerInvariant() is ".m3u" or ".pls")
            {
                url = _radioBrowserClient.ResolvePlaylist(url);
            }
            if (url == null)
            {
                // Reached when the playlist could not be read or held no http or https entry. The
                // message names the station.
                _playerService.FailRadio(generation, _multiLanguageService.GetValue("radio/playlistFailed", station.Name));
            }
            else
            {
                _playerService.OpenRadio(generation, url);
            }
        });
    }

    /// <summary>
    /// Ascending, then descending, then the table's own order again.
    /// </summary>
    public InternetRadioPageViewModel Sort(string table, string column)
    {
        lock (_gate)
        {
            // Clicking a new column starts it ascending. On the same column, Name goes from
            // ascending to descending, and then its entry is removed, giving back the table's own
            // order.
            if (!_sorts.TryGetValue(table, out var sort) || sort.Column != column)
            {
                _sorts[table] = (column, false);
            }
            else if (!sort.Descending)
            {
                _sorts[table] = (column, true);
            }
            else
            {
                _sorts.Remove(table);
            }
        }
        return Page();
    }

    /// <summary>
    /// The indexes are rows of the listener's table as shown (filtered, never sorted); the rows go
    /// before the row shown at insertBefore, or after the last one shown.
    /// </summary>
    public bool Move(IList<int> indexes, int insertBefore)
    {
        lock (_gate)
        {
            // Rows are rebuilt as shown now, with filters applied. The check below requires that
            // the table is unsorted, so the indexes match what the listener saw.
            List<RadioStation> shown = Arrange(Mine, MyStations(), station => station, _ => 0).ToList();
            // insertBefore may equal the shown count, which means after the last shown row. Any
            // index out of range rejects the whole move.
            if (_sorts.ContainsKey(Mine) || indexes.Count == 0 || indexes.Any(index => index < 0 || index >= shown.Count) || insertBefore < 0 || insertBefore > shown.Count)
            {
                return false;
            }
            // Duplicate indexes are dropped, and sorting keeps the moved rows in their shown
            // order.
            List<Guid> moving = indexes.Distinct().Order().Select(index => shown[index].Id).ToList();
            // The anchor is the first row at or after insertBefore that is not itself moving. With
            // A B C D shown and index 0 moved before 2, A moves and the anchor is C. After the
            // removal, B C D remains, and inserting at C gives B A C D.
            Guid? anchor = shown.Skip(insertBefore).Select(station => (Guid?)station.Id).FirstOrDefault(id => !moving.Contains(id!.Value));
            // Used only when no anchor follows. The rows then go right after the last staying
            // shown row, so filtered-out rows after it stay in place. If every shown row moves,
            // the rows go to the end.
            Guid? lastStaying = shown.Select(station => (Guid?)station.Id).LastOrDefault(id => !moving.Contains(id!.Value));

            List<RadioStation> list = Editable();
            // Looked up by Id in the settings list itself, so RemoveAll below removes these same
            // instances.
            List<RadioStation> moved = moving.Select(id => list.First(station => station.Id == id)).ToList();
            list.RemoveAll(moved.Contains);
            int at = anchor != null ? list.FindIndex(station => station.Id == anchor)
                : lastStaying != null ? list.FindIndex(station => station.Id == lastStaying) + 1
                : list.Count;
            list.InsertRange(at, moved);
            _userSettingsService.Save();
            return true;
        }
    }

    public RadioContextNavViewModel ContextNav(string table, string id)
    {
        lock (_gate)
        {
            if (table == Directory)
            {
                // A directory row can be saved only while it is in the current hits and not yet in
                // the listener's list.
                bool found = _hits.Any(hit => hit.StationUuid == id);
                bool saved = found && MyStations().Any(station => station.StationUuid == id);
                return new RadioContextNavViewModel { Table = table, Id = id, HasRow = found, CanPlay = found, Saved = saved, CanSave = found && !saved };
            }
            bool mine = MyStations().Any(station => Guid.TryParse(id, out Guid guid) && station.Id == guid);
            // A row of the listener's own list always counts as saved.
            return new RadioContextNavViewModel { Table = Mine, Id = id, HasRow = mine, CanPlay = mine, Saved = mine };
        }
    }

    /// <summary>
    /// An unknown table has no columns, so TryApplyFilter rejects filters for it and Arrange
    /// applies none.
    /// </summary>
    private static IReadOnlyList<string> Columns(string table) => table == Directory ? RadioColumns.Directory : table == Mine ? RadioColumns.Mine : [];

    private UserSettings.UserSettings Settings => _userSettingsService.UserSettings;

    /// <summary>
    /// The listener's list, its shipped stations as this version ships them.
    /// </summary>
    private List<RadioStation> MyStations() =>
        Settings.RadioStations?.Select(station => station.Source == RadioStationSource.Shipped ? _shipped.FirstOrDefault(shipped => shipped.Id == station.Id) ?? station : station).ToList()
        ?? [.. _shipped];

    /// <summary>
    /// The list in the settings, started from the shipped one.
    /// </summary>
    private List<RadioStation> Editable() => Settings.RadioStations ??= [.. _shipped];

    /// <summary>
    /// The table's rows through its filters and sort.
    /// </summary>
    private IEnumerable<T> Arrange<T>(string table, IEnumerable<T> rows, Func<T, RadioStation> station, Func<T, int> votes)
    {
        foreach (string column in Columns(table))
        {
            // Filters are applied column by column, and each one narrows the rows left by the ones
            // before.
            if (_filters.GetValueOrDefault(table + "-" + column) is { } filter)
            {
                // Votes come from the votes function, which gives 0 for every row in "mine".
                // Bitrate comes from the station. Text filters match any substring, ignoring case
                // in the current culture.
                rows = RadioColumns.IsNumber(column)
                    ? rows.Where(row => filter.Matches(column == RadioColumns.Votes ? votes(row) : station(row).Bitrate))
                    : rows.Where(row => TextOf(station(row), column).Contains(filter.Text, StringComparison.CurrentCultureIgnoreCase));
            }
        }
        if (_sorts.TryGetValue(table, out var sort))
        {
            // OrderBy is stable, so rows with equal keys keep their filtered order.
            rows = !RadioColumns.IsNumber(sort.Column)
                ? (sort.Descending ? rows.OrderByDescending(row => TextOf(station(row), sort.Column), StringComparer.CurrentCultureIgnoreCase)
                    : rows.OrderBy(row => TextOf(station(row), sort.Column), StringComparer.CurrentCultureIgnoreCase))
                : sort.Column == RadioColumns.Votes
                ? (sort.Descending ? rows.OrderByDescending(votes) : rows.OrderBy(votes))
                : (sort.Descending ? rows.OrderByDescending(row => station(row).Bitrate) : rows.OrderBy(row => station(row).Bitrate));
        }
        // Builds the list here, while the caller holds _gate, so no deferred query reads the
        // filters or sort after the lock is released.
        return rows.ToList();
    }

    /// <summary>
    /// Only text columns are asked here. Any other column gives an empty string.
    /// </summary>
    private static string TextOf(RadioStation station, string column) => column switch
    {
        RadioColumns.Name => station.Name,
        RadioColumns.Country => station.Country,
        RadioColumns.Tags => station.Tags,
        RadioColumns.Codec => station.Codec,
        _ => "",
    };

    /// <summary>
    /// Asks the directory for a page, one more than shown to know whether more follow; the results
    /// join the page when the search is still the same.
    /// </summary>
    private void Fetch(string search, int offset)
    {
        IReadOnlyList<RadioDirectoryHit>? hits = null;
        try
        {
            // Asks for one more row than a page. If 21 rows come back, 20 are kept and _hasMore is
            // set.
            hits = _radioBrowserClient.Search(search, offset, DirectoryPageSize + 1);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            // hits stays null, which the merge below turns into the "radio/search/failed" key.
            _logger.LogWarning("Radio Browser search for {Search} failed: {Message}", search, ex.Message);
        }
        lock (_gate)
        {
            // The answer is dropped when the listener started another search, or when another
            // fetch has already changed the number of hits held.
            if (search != _search || offset != _hits.Count)
            {
                return;
            }
            _hasMore = hits?.Count > DirectoryPageSize;
            // Hits whose uuid is already held are skipped, since the directory's order can shift
            // between pages.
            _hits.AddRange((hits ?? []).Take(DirectoryPageSize).Where(hit => !_hits.Any(known => known.StationUuid == hit.StationUuid)));
            // An empty table after a successful fetch gives "radio/search/none". A failed More
            // keeps the hits already held, but still shows the failure key.
            _searchErrorKey = hits == null ? "radio/search/failed" : _hits.Count == 0 ? "radio/search/none" : "";
        }
    }
}
