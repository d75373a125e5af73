using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// A track table: the page's range of tracks with their paging values and the
/// columns' filters.
/// </summary>
public class ContentViewModel
{
    // The tracks of the page's range
    public List<Track> Tracks { get; set; }

    // The range's paging values; total is the unranged list's count
    public int Skipped { get; set; }

    /// <summary>
    /// Total counts the whole filtered list. With Skipped 100 and 50 tracks, the page shows rows
    /// 101 to 150.
    /// </summary>
    public int Total { get; set; }

    // The filter popups of the table's columns — null where none is rendered
    public List<ContentColumnFilterViewModel> ColumnFilters { get; set; }
}
