namespace LorsaLio.LocalSound.Features.Library;

/// <summary>
/// What a view type shows of its tracks: its search, its column filters and its sort. Kept per view
/// type in the user's settings.
/// </summary>
public class ContentViewFilter
{
    public string Search { get; set; } = "";

    public List<ContentColumnFilter> ColumnFilters { get; set; } = [];

    /// <summary>
    /// 0 keeps the view's own order.
    /// </summary>
    public FieldType SortField { get; set; }

    public SortDirection SortDirection { get; set; } = SortDirection.Ascending;
}
