/*
 * Each route reads the station list, which is loaded once from the data file and shared. The JSON
 * routes answer with copies of the entries, without "titles". The stream, playlist and icon routes
 * find a station by matching /radio/stream/{slug} against its url_resolved.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace LocalSound.Stubs;

/// <summary>
/// Stand-in for the Radio Browser directory (LocalSoundOptions.RadioBrowserUrl) and the stations it
/// lists, from Data/stations.json: the JSON API's station search, stations by uuid, the click that
/// answers a station's stream address, and the station count per codec; and each station's stream:
/// endless silent MP3 (128 kbit/s, 44.1 kHz) paced in real time, with its ICY headers and, when
/// asked, a StreamTitle block every MetaInterval bytes that moves on through the station's
/// "titles". Stations also have M3U and PLS playlists and a small icon; the paths in the data file
/// are made absolute against the address asked. /radio/gone/... answers 404.
/// </summary>
public static class RadioBrowser
{
    public const int MetaInterval = 8192;
    public const int TitleSeconds = 20;

    private static readonly Lazy<List<JsonObject>> _stations = new(() =>
        JsonSerializer.Deserialize<List<JsonObject>>(File.ReadAllText(StubServer.DataFile("stations.json")))!);

    public static void Map(WebApplication app)
    {
        app.MapGet("/json/stations/search", (HttpRequest request, string? name, string? codec, int? offset, int? limit, string? order, bool? reverse) =>
        {
            IEnumerable<JsonObject> found = _stations.Value.Where(station =>
                Text(station, "name").Contains(name ?? "", StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(codec) || Text(station, "codec").Equals(codec, StringComparison.OrdinalIgnoreCase)));
            string key = order is "votes" or "clickcount" or "bitrate" ? order : "name";
            // Only votes, clickcount and bitrate are honoured. Any other order, random among them,
            // falls back to name, whereas Radio Browser sorts by many more fields.
            found = key == "name" ? found.OrderBy(station => Text(station, key), StringComparer.OrdinalIgnoreCase) : found.OrderBy(station => (int)station[key]!);
            if (reverse == true)
            {
                found = found.Reverse();
            }
            return Answer(request, found.Skip(offset ?? 0).Take(limit ?? int.MaxValue));
        });
        app.MapGet("/json/stations/byuuid", (HttpRequest request, string? uuids) =>
            Answer(request, _stations.Value.Where(station => (uuids ?? "").Split(',').Contains(Text(station, "stationuuid")))));
        app.MapGet("/json/stations/byuuid/{uuid}", (HttpRequest request, string uuid) =>
            Answer(request, _stations.Value.Where(station => Text(station, "stationuuid") == uuid)));
        app.MapGet("/json/url/{uuid}", (HttpRequest request, string uuid) =>
        {
            JsonObject? station = _stations.Value.FirstOrDefault(station => Text(station, "stationuuid") == uuid);
            if (station == null)
            {
                return Results.Json(new { ok = false, message = "station not found" });
            }
            lock (station)
            {
                // The count lives only in memory and Data/stations.json is never written, so it
                // starts again from the file's value whenever the stub restarts.
                station["clickcount"] = (int)station["clickcount"]! + 1;
            }
            return Results.Json(new { ok = true, message = "retrieved station url", stationuuid = uuid, name = Text(station, "name"), url = Absolute(request, Text(station, "url_resolved")) });
        });
        app.MapGet("/json/codecs/{codec}", (string codec) => _stations.Value
            .GroupBy(station => Text(station, "codec"), StringComparer.OrdinalIgnoreCase)
            .Where(group => group.Key.Equals(codec, StringComparison.OrdinalIgnoreCase))
            .Select(group => new { name = group.Key, stationcount = group.Count() }));

        app.MapGet("/radio/playlist/{file}", (HttpRequest request, string file) =>
        {
            string slug = Path.GetFileNameWithoutExtension(file);
            JsonObject? station = Find("/radio/stream/" + slug);
            if (station == null)
            {
                return Results.NotFound();
            }
            string stream = Absolute(request, "/radio/stream/" + slug), title = Text(station, "name");
            return Path.GetExtension(file) switch
            {
                ".m3u" => Results.Text($"#EXTM3U\n#EXTINF:-1,{title}\n{stream}\n", "audio/x-mpegurl"),
                ".pls" => Results.Text($"[playlist]\nNumberOfEntries=1\nFile1={stream}\nTitle1={title}\nLength1=-1\nVersion=2\n", "audio/x-scpls"),
                _ => Results.NotFound(),
            };
        });
        app.MapGet("/radio/icon/{file}", (string file) => Results.File(Icon(Path.GetFileNameWithoutExtension(file)), "image/bmp"));
        app.MapGet("/radio/stream/{slug}", StreamStation);
    }

    private static async Task StreamStation(HttpContext context, string slug)
    {
        JsonObject? station = Find("/radio/stream/" + slug);
        if (station == null)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }
        bool meta = context.Request.Headers["Icy-MetaData"] == "1";
        HttpResponse response = context.Response;
        response.ContentType = "audio/mpeg";
        response.Headers["icy-name"] = Text(station, "name");
        response.Headers["icy-genre"] = Text(station, "tags");
        response.Headers["icy-url"] = Text(station, "homepage");
        response.Headers["icy-br"] = "128";
        if (meta)
        {
            response.Headers["icy-metaint"] = MetaInterval.ToString();
        }
        string[] titles = station["titles"]?.AsArray().Select(title => (string)title!).ToArray() ?? [Text(station, "name") + " - Live"];

        // An MPEG-1 Layer III frame, stereo, with empty side information: silence.
        byte[] frame = new byte[417];
        (frame[0], frame[1], frame[2], frame[3]) = ((byte)0xFF, (byte)0xFB, (byte)0x90, (byte)0x04);
        // 38 frames of 1152 samples make about 0.993 s at 44.1 kHz, a little under the one second
        // that each later pass waits.
        const int FramesPerSecond = 38;
        int untilMeta = MetaInterval;
        string? sentTitle = null;
        CancellationToken aborted = context.RequestAborted;
        try
        {
            // A few seconds at once, as servers fill a player's buffer, then in real time.
            for (int second = 0; !aborted.IsCancellationRequested; second++)
            {
                var chunk = new MemoryStream();
                for (int count = 0; count < FramesPerSecond; count++)
                {
                    for (int at = 0; at < frame.Length;)
                    {
                        int part = meta ? Math.Min(frame.Length - at, untilMeta) : frame.Length - at;
                        chunk.Write(frame, at, part);
                        at += part;
                        untilMeta -= part;
                        if (meta && untilMeta == 0)
                        {
                            string title = titles[second / TitleSeconds % titles.Length];
                            chunk.Write(MetaBlock(title == sentTitle ? null : title));
                            sentTitle = title;
                            untilMeta = MetaInterval;
                        }
                    }
                }
                await response.Body.WriteAsync(chunk.ToArray(), aborted);
                await response.Body.FlushAsync(aborted);
                if (second >= 2)
                {
                    await Task.Delay(1000, aborted);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // The listener went away.
        }
    }

    /// <summary>
    /// A length byte (times 16), then StreamTitle='...'; padded with zeros; only the length byte
    /// when the title did not change.
    /// </summary>
    private static byte[] MetaBlock(string? title)
    {
        if (title == null)
        {
            return [0];
        }
        byte[] text = Encoding.UTF8.GetBytes($"StreamTitle='{title}';");
        byte[] block = new byte[1 + (text.Length + 15) / 16 * 16];
        block[0] = (byte)((text.Length + 15) / 16);
        text.CopyTo(block, 1);
        return block;
    }

    /// <summary>
    /// A 16 by 16 24-bit BMP in two colours taken from the name.
    /// </summary>
    private static byte[] Icon(string name)
    {
        byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(name));
        var bytes = new MemoryStream();
        var writer = new BinaryWriter(bytes);
        writer.Write("BM"u8);
        writer.Write(54 + 16 * 16 * 3);
        writer.Write(0);
        writer.Write(54);
        writer.Write(40);
        writer.Write(16);
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)24);
        writer.Write(0);
        writer.Write(16 * 16 * 3);
        writer.Write(2835);
        writer.Write(2835);
        writer.Write(0L);
        for (int row = 0; row < 16; row++)
        {
            for (int column = 0; column < 16; column++)
            {
                writer.Write(hash.AsSpan(row < 8 ? 0 : 3, 3));
            }
        }
        return bytes.ToArray();
    }

    private static IResult Answer(HttpRequest request, IEnumerable<JsonObject> stations) => Results.Json(stations.Select(station =>
    {
        JsonObject answer = station.DeepClone().AsObject();
        answer.Remove("titles");
        foreach (string key in new[] { "url", "url_resolved", "favicon" })
        {
            answer[key] = Absolute(request, Text(station, key));
        }
        return answer;
    }));

    private static JsonObject? Find(string streamPath) => _stations.Value.FirstOrDefault(station => Text(station, "url_resolved") == streamPath);

    private static string Text(JsonObject station, string key) => (string?)station[key] ?? "";

    private static string Absolute(HttpRequest request, string path) => path.StartsWith('/') ? $"{request.Scheme}://{request.Host}{path}" : path;
}
