using System.Diagnostics.CodeAnalysis;
using LorsaLio.LocalSound.ViewModels;
using LorsaLio.LocalSound.Features.UserSettings;

namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// Where a station listed in the Internet radio page came from.
/// </summary>
public enum RadioStationSource
{
    /// <summary>
    /// Ships in the application's own library.
    /// </summary>
    Shipped,

    /// <summary>
    /// Added by the listener and kept in their settings.
    /// </summary>
    User,

    /// <summary>
    /// Taken from the Radio-Browser directory and not yet added by the listener.
    /// </summary>
    Directory,
}

/// <summary>
/// Pulls the Internet radio page together from the station tables held by each.
/// </summary>
/// <remarks>
/// The settings service is the single writer of the listener's playlist and stays unaware of how the
/// playlist is presented in the library. Importing the shipped stations belongs with the application
/// rather than with the settings store, which holds no library at all. Every shipped station ships in
/// English and the listener reads the catalogue in their own language, so the two were never allowed to
/// disagree about a name. This service owns the merge of the two sides, which keeps the settings
/// service's contract with the page pass down to an add and a remove.
/// </remarks>
public interface IRadioService
{
    /// <summary>
    /// Builds the Internet radio page from every station the listener can reach.
    /// </summary>
    /// <returns>The page, with player state included when something is playing or paused.</returns>
    InternetRadioPageViewModel Page();

    /// <summary>
    /// Shows the stations that match the given text, searching the directory of Internet radio stations.
    /// </summary>
    /// <param name="text">The text to match, anywhere in a station name.</param>
    /// <returns>The page, followed here whatever was last played; empty when nothing matched.</returns>
    InternetRadioPageViewModel Search(string text);

    /// <summary>
    /// Showed the next page of the stations that match the earlier text.
    /// </summary>
    /// <returns>The page, followed here whatever was last played; empty when nothing more matched.</returns>
    InternetRadioPageViewModel More();

    /// <summary>
    /// Adds a station from the form on the page, keeping what was shown and wherever it was scrolled.
    /// </summary>
    /// <param name="name">The name the station is to be listed under.</param>
    /// <param name="url">The address the stream is sent to.</param>
    /// <returns>The page, with the station added and down the unexpected-changes indicator.</returns>
    InternetRadioPageViewModel Add(string name, string url);

    /// <summary>
    /// Adds a station found in the directory to the listener's stations, keeping what was shown.
    /// </summary>
    /// <param name="stationUuid">The directory's identifier for the station.</param>
    /// <returns>The page, with the station added and down the unexpected-changes indicator.</returns>
    InternetRadioPageViewModel AddFromDirectory(string stationUuid);

    /// <summary>
    /// Telss whether an address is one of the shipped stations held here, which are sent to the listener
    /// in English while the rest are read from the catalogue in the listener's own language.
    /// </summary>
    /// <param name="url">The address the browser asked about.</param>
    /// <returns>True for a shipped station.</returns>
    bool IsKnownHomepage(string url);

    /// <summary>
    /// Removes a station from the listener's stations, keeping what was shown.
    /// </summary>
    /// <param name="id">The station to remove.</param>
    /// <returns>The page, with the station gone and down the unexpected-changes indicator.</returns>
    InternetRadioPageViewModel Remove(Guid id);

    /// <summary>
    /// Applies the text and date range typed into a column's filter and shows what that narrowed to.
    /// </summary>
    /// <param name="table">Which of the two tables the column is in.</param>
    /// <param name="column">The column whose filter was submitted.</param>
    /// <param name="text">The text typed into the column's plain filter.</param>
    /// <param name="exact">The exact source text typed into the left filter in a grouped column.</param>
    /// <param name="from">The from date as typed.</param>
    /// <param name="to">The to date as typed.</param>
    /// <param name="errorKey">What to say when the text is empty.</param>
    /// <param name="exactInvalid">Whether the exact source text could not be read as a number.</param>
    /// <param name="fromInvalid">Whether the from date could not be read as a date.</param>
    /// <param name="toInvalid">Whether the to date could not be read as a date.</param>
    /// <returns>True when the filter was applied.</returns>
    bool TryApplyFilter(string table, string column, string? text, string? exact, string? from, string? to,
        out string errorKey, out bool exactInvalid, out bool fromInvalid, out bool toInvalid);

    /// <summary>
    /// Removes the filter from a column, showing the whole table again, with the filter row's editor
    /// folded shut as it is shut on the main page.
    /// </summary>
    /// <param name="table">Which of the two tables the column is in.</param>
    /// <param name="column">The column whose filter is being removed.</param>
    void ClearFilter(string table, string column);

    /// <summary>
    /// Gathers the form fields back together for the listener to look at, having stated why one of them
    /// was rejected.
    /// </summary>
    /// <param name="table">Which of the two tables the column is in.</param>
    /// <param name="column">The column whose filter was being looked at.</param>
    /// <param name="text">What was left typed into its plain filter.</param>
    /// <param name="exact">What was left typed into its left filter, for a grouped column.</param>
    /// <param name="from">What was left typed into its from date.</param>
    /// <param name="to">What was left typed into its to date.</param>
    /// <param name="errorKey">What to say when the text is empty.</param>
    /// <param name="exactInvalid">Whether the exact source text could not be read as a number.</param>
    /// <param name="fromInvalid">Whether the from date could not be read as a date.</param>
    /// <param name="toInvalid">Whether the to date could not be read as a date.</param>
    /// <returns>The filter form.</returns>
    RadioColumnFilterViewModel FilterForm(string table, string column, string? text, string? exact, string? from, string? to,
        string? errorKey, bool exactInvalid, bool fromInvalid, bool toInvalid);

    /// <summary>
    /// Plays a station.
    /// </summary>
    /// <param name="table">Which of the two tables the station is in.</param>
    /// <param name="id">The station to play, in whichever form that table holds.</param>
    void Play(string table, string id);

    /// <summary>
    /// Reorders the table by the given column, or takes the order back off when the order set off for
    /// first is asked for twice and the second gesture is meant as the default tapping rule.
    /// </summary>
    /// <param name="table">Which of the two tables the column is in.</param>
    /// <param name="column">The column taken as the key.</param>
    /// <returns>The page, with the table reordered and down the unexpected-changes indicator.</returns>
    InternetRadioPageViewModel Sort(string table, string column);

    /// <summary>
    /// Moves the listener's stations between the positions named, to <paramref name="insertBefore"/> as
    /// the hole being left by the drag, so the order they are played in can be reshaped.
    /// </summary>
    /// <param name="indexes">The positions within the listener's playlist, as the browser last knew them.</param>
    /// <param name="insertBefore">The position of the unmoved row the stations are to be inserted before.</param>
    /// <returns>False when the move no longer fits the playlist the browser was shown, which is the
    /// listener's playlist having been edited from another tab.</returns>
    bool Move(IList<int> indexes, int insertBefore);

    /// <summary>
    /// Comes at what is played after the named one and at whatever is being played now, in either table,
    /// for the context menu to offer links to the track behind the station.
    /// </summary>
    /// <param name="table">Which of the two tables the station is in.</param>
    /// <param name="id">The station to look around.</param>
    /// <returns>The links to follow.</returns>
    RadioContextNavViewModel ContextNav(string table, string id);
}
