using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// Queries the Radio-Browser directory.
/// </summary>
public interface IRadioBrowserClient
{
    /// <summary>
    /// Searches the directory for stations whose names match the given text.
    /// </summary>
    /// <param name="name">The text to match, anywhere in the station name.</param>
    /// <param name="offset">The first item to take, for the next-page controls.</param>
    /// <param name="limit">Maximum stations to take.</param>
    /// <returns>The stations, best-known first.</returns>
    IReadOnlyList<RadioDirectoryHit> Search(string name, int offset, int limit);

    /// <summary>
    /// Counts the MP3 stations the directory holds, so the listener can see the size of the pool the
    /// picture is drawn from.
    /// </summary>
    /// <returns>The count, or null when it could not be asked.</returns>
    int? Mp3StationCount();

    /// <summary>
    /// Tells the directory a station was played.
    /// </summary>
    /// <param name="stationUuid">The directory's identifier for the station.</param>
    /// <returns>The stream address the player should hold, or null when it could not be reached.</returns>
    string? TryClick(string stationUuid);

    /// <summary>
    /// Reads a playlist held at a stream address and returns the address within it worth holding in its
    /// place, which is the highest push quality the list recommends, falling back to the closest kind of
    /// address it can be opened as.
    /// </summary>
    /// <param name="url">The stream address to read.</param>
    /// <returns>The address within the list, or null when none could be followed.</returns>
    string? ResolvePlaylist(string url);
}
