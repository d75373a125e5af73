using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;

namespace LorsaLio.LocalSound.Features.Radio;

/// <summary>
/// Asks the Radio-Browser JSON API at LocalSoundOptions.RadioBrowserUrl, naming the program in its
/// user agent as the directory asks; reads M3U and PLS playlists from the stations themselves.
/// </summary>
public class RadioBrowserClient : IRadioBrowserClient
{
    /// <summary>
    /// Only MP3 stations are searched: the player opens MP3 streams.
    /// </summary>
    public const string Codec = "MP3";

    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private int? _mp3StationCount;

    public RadioBrowserClient(IOptions<LocalSoundOptions> options)
    {
        _baseUrl = options.Value.RadioBrowserUrl.TrimEnd('/');
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        _http.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("LocalSound", Program.GetFullVersion()));
    }

    /// <summary>
    /// Best-voted first. Throws HttpRequestException (or a timeout's TaskCanceledException) when the
    /// directory could not be asked.
    /// </summary>
    public IReadOnlyList<RadioDirectoryHit> Search(string name, int offset, int limit) =>
        _http.GetFromJsonAsync<List<RadioDirectoryHit>>($"{_baseUrl}/json/stations/search?name={Uri.EscapeDataString(name)}"
            + $"&codec={Codec}&order=votes&reverse=true&hidebroken=true&offset={offset}&limit={limit}").GetAwaiter().GetResult() ?? [];

    /// <summary>
    /// Asked once; a failure is asked again next time.
    /// </summary>
    public int? Mp3StationCount()
    {
        if (_mp3StationCount == null)
        {
            try
            {
                List<CodecCount>? codecs = _http.GetFromJsonAsync<List<CodecCount>>($"{_baseUrl}/json/codecs/{Codec}").GetAwaiter().GetResult();
                _mp3StationCount = codecs?.Where(codec => string.Equals(codec.Name, Codec, StringComparison.OrdinalIgnoreCase)).Sum(codec => codec.StationCount);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
            {
                return null;
            }
        }
        return _mp3StationCount;
    }

    public string? TryClick(string stationUuid)
    {
        try
        {
            Click? click = _http.GetFromJsonAsync<Click>($"{_baseUrl}/json/url/{Uri.EscapeDataString(stationUuid)}").GetAwaiter().GetResult();
            return click is { Ok: true, Url.Length: > 0 } ? click.Url : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The list's first http(s) entry (PLS FileN lines, else M3U lines that are no comments), which
    /// is the one it recommends; an entry relative to the list is read against its address.
    /// </summary>
    public string? ResolvePlaylist(string url)
    {
        string text;
        try
        {
            text = _http.GetStringAsync(url).GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or InvalidOperationException or UriFormatException)
        {
            return null;
        }

        string[] lines = text.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        bool pls = lines.FirstOrDefault()?.Equals("[playlist]", StringComparison.OrdinalIgnoreCase) == true;
        IEnumerable<string> entries = pls
            ? lines.Where(line => line.StartsWith("File", StringComparison.OrdinalIgnoreCase) && line.Contains('=')).Select(line => line[(line.IndexOf('=') + 1)..].Trim())
            : lines.Where(line => !line.StartsWith('#'));
        return entries
            .Select(entry => Uri.TryCreate(new Uri(url), entry, out Uri? address) ? address : null)
            .FirstOrDefault(address => address?.Scheme is "http" or "https")?.AbsoluteUri;
    }

    private class CodecCount
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = "";

        [JsonPropertyName("stationcount")]
        public int StationCount { get; set; }
    }

    private class Click
    {
        [JsonPropertyName("ok")]
        public bool Ok { get; set; }

        [JsonPropertyName("url")]
        public string Url { get; set; } = "";
    }
}
