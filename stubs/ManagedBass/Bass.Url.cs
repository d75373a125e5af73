// Stand-in for BASS's internet streams (BASS_StreamCreateURL, BASS_ChannelGetTags) and ManagedBass's
// tag helper. As BASS does, the URL is fetched over HTTP asking for in-band metadata (Icy-MetaData);
// the answer's status line and headers are the HTTP tags (icy-name among them), the first MP3 frame
// gives the rate and channels, and the download goes on reading the stream: each StreamTitle block
// becomes the META tag and calls the MetadataReceived syncs; the end of the download stops the
// channel and calls its End syncs. Play, pause and position run on the same clock as files; the
// stream has no length. Other formats than MP3 are refused, as BASS does without its add-ons.
using System.Runtime.InteropServices;
using System.Text;

namespace ManagedBass;

public static partial class Bass
{
    /// <summary>
    /// BASS_CONFIG_NET_TIMEOUT's default.
    /// </summary>
    private static readonly TimeSpan NetTimeout = TimeSpan.FromSeconds(5);
    private static readonly HttpClient _net = new() { Timeout = Timeout.InfiniteTimeSpan };

    public static int CreateStream(string Url, int Offset, BassFlags Flags, DownloadProcedure? Procedure, IntPtr User = default)
    {
        lock (_gate)
        {
            if (!_initialized.Contains(CurrentDevice))
            {
                Fail(Errors.Init);
                return 0;
            }
        }
        if (!Uri.TryCreate(Url, UriKind.Absolute, out Uri? uri) || uri.Scheme is not ("http" or "https"))
        {
            Fail(Errors.FileOpen);
            return 0;
        }

        var download = new CancellationTokenSource();
        var (opened, error) = Connect(uri, download.Token).GetAwaiter().GetResult();
        if (opened == null)
        {
            download.Dispose();
            Fail(error);
            return 0;
        }

        int block = opened.Channels * 2;
        var channel = new Channel
        {
            Device = CurrentDevice,
            Decode = Flags.HasFlag(BassFlags.Decode),
            Block = block,
            BytesPerSecond = (long)opened.Rate * block,
            Length = -1,
            Download = download,
        };
        int handle;
        lock (_gate)
        {
            handle = ++_lastHandle;
            _channels[handle] = channel;
            SetTag(channel, TagType.HTTP, opened.Headers);
            if (opened.Meta != null)
            {
                SetTag(channel, TagType.META, [opened.Meta]);
            }
        }
        _ = Task.Run(() => Follow(handle, channel, opened.Reader, opened.Response, download.Token));
        Succeed();
        return handle;
    }

    /// <summary>
    /// The tags of a kind: one string, or for HTTP and ICY strings one after another, each ending
    /// with a zero and the list with another.
    /// </summary>
    public static IntPtr ChannelGetTags(int Handle, TagType Tags)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return IntPtr.Zero;
            }
            if (channel.Tags.TryGetValue(Tags, out IntPtr tags))
            {
                return tags;
            }
            Fail(Errors.NotAvailable);
            return IntPtr.Zero;
        }
    }

    private sealed record Opened(HttpResponseMessage Response, IcyReader Reader, string[] Headers, string? Meta, int Rate, int Channels);

    /// <summary>
    /// Asks for the stream and reads until its first MP3 frame, within the net timeout.
    /// </summary>
    private static async Task<(Opened?, Errors)> Connect(Uri uri, CancellationToken cancel)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        timeout.CancelAfter(NetTimeout);
        HttpResponseMessage? response = null;
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Add("Icy-MetaData", "1");
            response = await _net.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                return (null, Errors.FileOpen);
            }
            string[] headers =
            [
                $"HTTP/{response.Version} {(int)response.StatusCode} {response.ReasonPhrase}",
                .. response.Headers.Concat(response.Content.Headers).Select(header => header.Key + ": " + string.Join(", ", header.Value)),
            ];
            int.TryParse(response.Headers.TryGetValues("icy-metaint", out var values) ? values.First() : "", out int metaInterval);
            var reader = new IcyReader(await response.Content.ReadAsStreamAsync(timeout.Token), metaInterval);

            // BASS looks for the format at the start of the stream.
            byte[] start = new byte[8192];
            int length = 0;
            string? meta = null;
            while (length < start.Length)
            {
                int read = await reader.ReadAsync(start.AsMemory(length), text => meta = text, timeout.Token);
                if (read == 0)
                {
                    break;
                }
                length += read;
                if (FindMp3Frame(start.AsSpan(0, length)) is var (rate, channels))
                {
                    return (new Opened(response, reader, headers, meta, rate, channels), Errors.OK);
                }
            }
            response.Dispose();
            return (null, Errors.FileFormat);
        }
        catch (OperationCanceledException)
        {
            response?.Dispose();
            return (null, Errors.Timeout);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            response?.Dispose();
            return (null, Errors.FileOpen);
        }
    }

    /// <summary>
    /// Reads the stream on while the channel lives, taking its metadata; its end stops the channel.
    /// </summary>
    private static async Task Follow(int handle, Channel channel, IcyReader reader, HttpResponseMessage response, CancellationToken cancel)
    {
        byte[] buffer = new byte[16384];
        try
        {
            while (await reader.ReadAsync(buffer, meta => Metadata(handle, channel, meta), cancel) > 0)
            {
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or HttpRequestException)
        {
            // Freed, or the connection broke.
        }
        finally
        {
            response.Dispose();
        }

        List<(int Sync, SyncProcedure Procedure, IntPtr User)> syncs;
        lock (_gate)
        {
            if (cancel.IsCancellationRequested || _channels.GetValueOrDefault(handle) != channel)
            {
                return;
            }
            Halt(channel, PlaybackState.Stopped);
            syncs = [.. channel.EndSyncs];
        }
        Call(handle, syncs);
    }

    private static void Metadata(int handle, Channel channel, string meta)
    {
        List<(int Sync, SyncProcedure Procedure, IntPtr User)> syncs;
        lock (_gate)
        {
            if (_channels.GetValueOrDefault(handle) != channel)
            {
                return;
            }
            SetTag(channel, TagType.META, [meta]);
            syncs = [.. channel.MetaSyncs];
        }
        ThreadPool.QueueUserWorkItem(_ => Call(handle, syncs));
    }

    private static void SetTag(Channel channel, TagType type, string[] strings)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(string.Concat(strings.Select(text => text + "\0")) + (type == TagType.META ? "" : "\0"));
        IntPtr memory = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, memory, bytes.Length);
        if (channel.Tags.Remove(type, out IntPtr old))
        {
            Marshal.FreeHGlobal(old);
        }
        channel.Tags[type] = memory;
    }

    /// <summary>
    /// The sample rate and channels of the first MPEG audio frame header.
    /// </summary>
    private static (int Rate, int Channels)? FindMp3Frame(ReadOnlySpan<byte> data)
    {
        ReadOnlySpan<int> rates = [44100, 48000, 32000];
        for (int at = 0; at + 4 <= data.Length; at++)
        {
            if (data[at] != 0xFF || (data[at + 1] & 0xE0) != 0xE0)
            {
                continue;
            }
            int version = (data[at + 1] >> 3) & 3, layer = (data[at + 1] >> 1) & 3, bitrate = data[at + 2] >> 4, rate = (data[at + 2] >> 2) & 3;
            if (version == 1 || layer == 0 || bitrate is 0 or 15 || rate == 3)
            {
                continue;
            }
            // MPEG 1, 2 and 2.5 halve the rate each time.
            return (rates[rate] >> (version == 3 ? 0 : version == 2 ? 1 : 2), data[at + 3] >> 6 == 3 ? 1 : 2);
        }
        return null;
    }

    /// <summary>
    /// Reads a stream's audio, taking out the metadata block that follows every metaInterval bytes
    /// (a length byte times 16, then the text padded with zeros).
    /// </summary>
    private sealed class IcyReader
    {
        private readonly Stream _body;
        private readonly int _metaInterval;
        private int _untilMeta;

        public IcyReader(Stream body, int metaInterval)
        {
            _body = body;
            _metaInterval = _untilMeta = metaInterval;
        }

        public async Task<int> ReadAsync(Memory<byte> buffer, Action<string> onMeta, CancellationToken cancel)
        {
            if (_metaInterval > 0 && _untilMeta == 0)
            {
                byte[] size = new byte[1];
                if (await _body.ReadAsync(size, cancel) == 0)
                {
                    return 0;
                }
                if (size[0] > 0)
                {
                    byte[] meta = new byte[size[0] * 16];
                    await _body.ReadExactlyAsync(meta, cancel);
                    onMeta(Encoding.UTF8.GetString(meta).TrimEnd('\0'));
                }
                _untilMeta = _metaInterval;
            }
            int read = await _body.ReadAsync(_metaInterval > 0 ? buffer[..Math.Min(buffer.Length, _untilMeta)] : buffer, cancel);
            _untilMeta -= read;
            return read;
        }
    }
}

public static class Extensions
{
    /// <summary>
    /// The strings of a tag list, up to the empty one that ends it.
    /// </summary>
    public static string[] ExtractMultiStringUtf8(IntPtr Ptr)
    {
        List<string> strings = [];
        while (Ptr != IntPtr.Zero && Marshal.ReadByte(Ptr) != 0)
        {
            int length = 0;
            while (Marshal.ReadByte(Ptr, length) != 0)
            {
                length++;
            }
            strings.Add(Marshal.PtrToStringUTF8(Ptr, length));
            Ptr += length + 1;
        }
        return [.. strings];
    }
}
